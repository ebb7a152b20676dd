using System;
using System.IO;
using ComponentAce.Compression.Libs.zlib;

namespace Garmedex.Messages
{
    public class Helpers
    {
        /// <summary>
        /// msgs from  api require no time zone info
        /// </summary>
        public static readonly DateTime DT_01JAN1970_UTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        /// <summary>
        /// Convers the Datetime object into a time_t value
        /// </summary>
        /// <param name="dt">Datetime value to convert</param>
        /// <returns>time_t value</returns>
        public static Int32 ToTimeT(DateTime dt)
        {
            DateTime utcDt = dt.ToUniversalTime();
            // The cast truncates fractional seconds, and dates past 2038 overflow Int32.
            return (System.Int32)(utcDt.Subtract(DT_01JAN1970_UTC).TotalSeconds);
        }

        /// <summary>
        /// Converts the time_t value to a Datetime object
        /// </summary>
        /// <param name="timeT">time_t value to convert</param>
        /// <returns>Datetime value</returns>
        public static DateTime ToDateTime(Int32 timeT)
        {
            DateTime convDateTime = DT_01JAN1970_UTC;
            convDateTime = convDateTime.AddSeconds(timeT);
            // The result is in local time, so it round-trips through ToTimeT, which converts back
            // to UTC.
            return convDateTime.ToLocalTime();
        }

        /// <summary>
        /// Compresses the supplied byte array with ZLib compression
        /// </summary>
        /// <param name="buff">Byte array being compressed</param>
        /// <returns>Byte array containing the compressed buffer passed to this method</returns>
        public static byte[] ZLibCompress(byte[] buff)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Compression level 1 favours speed over compression ratio.
                var zOutputStream = new ZOutputStream(memoryStream, 1);
                zOutputStream.Write(buff, 0, buff.Length);
                zOutputStream.Flush();
                zOutputStream.Close();
                byte[] outBuff = memoryStream.ToArray();
                memoryStream.Close();
                return outBuff;
            }
        }

        /// <summary>
        /// Decompresses the supplied byte array using ZLib decompression
        /// </summary>
        /// <param name="buff">Byte array being decompressed</param>
        /// <returns>Byte array containing the decompressed buffer passed to this method</returns>
        public static byte[] ZlibDecompress(byte[] buff, int index, int length)
        {
            using (var memoryStream = new MemoryStream())
            {
                // A ZOutputStream without a level inflates, so writing compressed bytes produces
                // the decompressed output.
                var zOutputStream = new ZOutputStream(memoryStream);
                zOutputStream.Write(buff, index, length);
                // finish flushes the remaining inflated bytes before the stream is read.
                zOutputStream.finish();
                zOutputStream.Close();
                byte[] outBuff = memoryStream.ToArray();
                memoryStream.Close();
                return outBuff;
            }
        }
    }
}
