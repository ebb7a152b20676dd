/*
 * Builds a refresh request tagged with the API_USER instruction. It reports REFRESH only when the
 * historical data server flag is set and NONE otherwise. After the base class has written either
 * wire format, it stamps its own fixed integer into bytes 8 to 11.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// Class for requesting historical data in bars (OHLCV)
    /// </summary>
    public class MsgHistReqRefresh : MsgHistRequest
    {
        static MsgHistReqRefresh() { SetFieldIndex(typeof(MsgHistReqRefresh)); }

        public MsgHistReqRefresh() 
        {
            Instructions = "API_USER";
        }

        public override CS_MESSAGE Type { get { return !MessageFactory.IsHistoricalDataServer ? CS_MESSAGE.NONE : CS_MESSAGE.REFRESH; } }

        public override byte[] Serialize()
        {
            base.Serialize();
            // base.Serialize throws for a TICK request before this overwrite is reached, so a TICK
            // refresh never gets its constant.
            Array.Copy(BitConverter.GetBytes(1509), 0, Data, 8, 4);   // mmmm hack
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);
            Array.Copy(BitConverter.GetBytes(509), 0, o, 8, 4);   // TWS hack
            return o;
        }
    }
}
