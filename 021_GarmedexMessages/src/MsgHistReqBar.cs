/*
 * Builds a bar-history request tagged with the API_USER instruction. It reports message type NONE
 * unless the historical data server flag is set. After the base class writes its fields, it
 * overwrites bytes 8 to 11 of either output format with a fixed integer.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// Class for requesting historical data in bars (OHLCV)
    /// </summary>
    public class MsgHistReqBar : MsgHistRequest
    {
        static MsgHistReqBar() { SetFieldIndex(typeof(MsgHistReqBar)); }

        public MsgHistReqBar()
        {
            Instructions = "API_USER";
        }

        public override CS_MESSAGE Type { get { return !MessageFactory.IsHistoricalDataServer ? CS_MESSAGE.NONE : CS_MESSAGE.BAR; } }

        public override byte[] Serialize()
        {
            base.Serialize();
            // This runs after base.Serialize, so the constant replaces whatever the header wrote
            // at bytes 8 to 11; BitConverter uses the machine's byte order.
            Array.Copy(BitConverter.GetBytes(1511), 0, Data, 8, 4);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);
            Array.Copy(BitConverter.GetBytes(501), 0, o, 8, 4);   // TWS hack
            return o;
        }
    }
}
