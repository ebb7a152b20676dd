/*
 * Decodes and encodes the reply to a historical data request. The reply echoes the request fields
 * and adds a status, an error text, a bar count and a binary block of packed bars. Both
 * Deserialize overloads fill the properties and then call DeserializeHelper. That helper runs
 * Helpers.ZlibDecompress when SmartID is positive and slices the bytes into BarData values. The
 * class enumerates those values. Serialize and ToByteArray send RawData as it is held, without
 * compressing it or rebuilding it from Bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// Response message for historical data.  Contains the requested symbol's
    /// data in binary format.
    /// </summary>
    public class MsgHistResponse : MsgUserBase, IEnumerable<MsgHistResponse.BarData>
    {
        /// <summary>
        /// 40 bytes per bar: a 4-byte time, four 8-byte doubles (open, close, high, low) and a
        /// 4-byte volume.
        /// </summary>
        private const int BAR_DATA_SIZE = 40;

        protected static readonly int REQID;                 // uint
        protected static readonly int REQTYPE;               // int - DBARTYPE
        protected static readonly int STARTDATE;             // int - seconds from BW epoch
        protected static readonly int ENDDATE;               // int - seconds form BW epoch
        protected static readonly int INTERVAL;              // uint 
        protected static readonly int COOKIE;
        protected static readonly int STATUS;
        protected static readonly int ERROR;
        protected static readonly int BARCOUNT;
        protected static readonly int BINARYSIZE;
        protected static readonly int BARDATA;

        public Property<uint> ReqID;
        public Property<DBARTYPE> ReqType;
        public Property<DateTime> StartDate;
        public Property<DateTime> EndDate;
        public Property<uint> Interval;
        public Property<int> Cookie;

        public Property<int> Status;
        public StringProperty Error;
        public Property<int> BarCount;
        public Property<int> BinarySize;

        public BinaryProperty RawData;
        public BarData[] Bars;

        static MsgHistResponse() { SetFieldIndex(typeof(MsgHistResponse)); }
        public MsgHistResponse() : base() { }
        public MsgHistResponse(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgHistResponse(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer,index);

            Get(REQID, ref ReqID);
            Get(REQTYPE, ref ReqType);
            Get(STARTDATE, ref StartDate);
            Get(ENDDATE, ref EndDate);
            Get(INTERVAL, ref Interval);
            Get(COOKIE, ref Cookie);

            Get(STATUS, ref Status);
            Get(ERROR, ref Error);
            Get(BARCOUNT, ref BarCount);
            Get(BINARYSIZE, ref BinarySize);
            
            Get(BARDATA, ref RawData);

            DeserializeHelper();
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            // Same 24-byte request echo as the request message, followed by Status at +24, a
            // 100-byte Error slot at +28 and BarCount at +128.
            int offset = index + base.OldSize(vTable);

            ReqID = BitConverter.ToUInt32(buff, offset);

            ReqType = (DBARTYPE) BitConverter.ToInt32(buff, offset + 4);
            StartDate = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 8));
            EndDate = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 12));

            Interval = BitConverter.ToUInt32(buff, offset + 16);
            Cookie = BitConverter.ToInt32(buff, offset + 20);

            Status = BitConverter.ToInt32(buff, offset + 24);
            Error = OldGetString(buff, offset + 28, 100);
            BarCount = BitConverter.ToInt32(buff, offset + 128);

            // Everything from offset + 132 to the end of the buffer is taken as bar data, so the
            // buffer must end where this message ends.
            RawData = new byte[buff.Length - (offset + 132)];
            Array.Copy(buff, offset + 132, RawData.Value, 0, buff.Length - (offset + 132));

            DeserializeHelper();
        }

        private void DeserializeHelper()
        {
            // With a positive SmartID the payload is decompressed. Any exception is dropped and
            // RawData stays as received, so undecompressed bytes are then sliced as bars.
            if ((int) SmartID > 0)
            {
                try
                {
                    RawData = Helpers.ZlibDecompress(RawData, 0, RawData.Value.Length);
                }
                catch (Exception)
                {
                }
            }

            // The count is capped by what the bytes can hold. BarCount 5 with 100 bytes gives
            // available 2, so 2 bars. A negative BarCount or null data gives 0 bars.
            int available = RawData.Value == null ? 0 : RawData.Value.Length / BAR_DATA_SIZE;
            int count = Math.Max(0, Math.Min((int) BarCount, available));

            Bars = new BarData[count]; 
            for (int i = 0; i < count; i++) 
            {
                int o = BAR_DATA_SIZE * i;
                // Each bar is read in the order time, open, close, high, low, volume, matching the
                // BarData constructor's parameter order.
                Bars[i] = new BarData(
                    Helpers.ToDateTime(BitConverter.ToInt32(RawData, o)),  // time
                    BitConverter.ToDouble(RawData, o + 4),                // open
                    BitConverter.ToDouble(RawData, o + 12),                // close
                    BitConverter.ToDouble(RawData, o + 20),               // high
                    BitConverter.ToDouble(RawData, o + 28),                // low
                    BitConverter.ToUInt32(RawData, o + 36)                 // volume
                ); 
            }
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(REQID, ReqID);

            Set(REQTYPE, ReqType);
            Set(STARTDATE, StartDate);
            Set(ENDDATE, EndDate);
            Set(INTERVAL, Interval);
            Set(COOKIE, Cookie);
            Set(STATUS, Status);
            Set(ERROR, Error);
            Set(BARCOUNT, BarCount);
            Set(BINARYSIZE, BinarySize);
            Set(BARDATA, RawData);

            // This comes after all Set calls so the fixed integer replaces bytes 8 to 11 of the
            // header already in Data.
            Array.Copy(BitConverter.GetBytes(1501), 0, Data, 8, 4);   // mmmm hack

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            // RawData must hold an array here, because both the copy below and OldSize read
            // RawData.Value.Length.
            byte[] o = base.ToByteArray(vTable);

            int offset = base.OldSize(vTable);

            OldSetUInt(o, ReqID, offset);
            OldSetInt(o, (Property<int>)(int)ReqType.Value, offset + 4);
            OldSetDateTime(o, StartDate, offset + 8);
            OldSetDateTime(o, EndDate, offset + 12);
            OldSetUInt(o, Interval, offset + 16);
            OldSetInt(o, Cookie, offset + 20);
            OldSetInt(o, Status, offset + 24);
            OldSetString(o, Error, offset + 28, 100);
            OldSetInt(o, BarCount, offset + 128);
            // BinarySize is calculated on server - no need to set it
            Array.Copy(RawData.Value, 0, o, 320, RawData.Value.Length);
            Array.Copy(BitConverter.GetBytes(501), 0, o, 8, 4);   // TWS hack
            return o;
        }

        public override CS_MESSAGE Type
        {
            // Reports CHART_START when the historical data server flag is set and BAR otherwise.
            get { return MessageFactory.IsHistoricalDataServer ? CS_MESSAGE.CHART_START : CS_MESSAGE.BAR; }
        }

        public override void Clear()
        {
            base.Clear();

            ReqID.Clear();
            ReqType.Clear();
            StartDate.Clear();
            EndDate.Clear();
            Interval.Clear();
            Cookie.Clear();
            Status.Clear();
            Error.Clear();
            BarCount.Clear();
        }
        protected override int OldSize(bool vTable)
        {
            // 132 fixed bytes plus the payload. Three uncompressed bars (120 bytes) give base +
            // 252.
            return base.OldSize(vTable) + 132 + RawData.Value.Length;
        }

        #region Enumerable

        public IEnumerator<BarData> GetEnumerator()
        {
            // Bars is null until a Deserialize overload has run, so enumeration then yields
            // nothing instead of throwing.
            if (Bars == null)
                yield break;

            foreach (BarData bar in Bars)
                yield return bar;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One decoded bar. It is a struct, so an element obtained by enumeration is a copy and
        /// changing it leaves Bars untouched.
        /// </summary>
        public struct BarData
        {
            public DateTime Time;
            public double Open;
            public double Close;
            public double High;
            public double Low;
            public uint Volume;

           public BarData(DateTime time, double open, double close, double high, double low, uint volume)
            {
                Time = time;
                Open = open;
                Close = close;
                High = high;
                Low = low;
                Volume = volume;
            }

           /// <summary>
           /// Pipe-separated in field order Time, Open, Close, High, Low, Volume.
           /// </summary>
           public override string ToString()
           {
                return Time + "|" + Open + "|" + Close + "|" + High + "|" + Low + "|" + Volume;
           }

        }
        #endregion
    }
}
