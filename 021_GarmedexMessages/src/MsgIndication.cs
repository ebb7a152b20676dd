/*
 * Carries one symbol's market indication (bid, ask and close). The values go either through the
 * indexed Get/Set format or through a 12-byte fixed-offset block of three 4-byte floats placed
 * after the base block. Prices are doubles in memory, so the fixed-offset path narrows them on
 * write and widens them on read. The class can also be built from a MsgReqIndication.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// Class for critical MARKET_INDICATION fields
    /// </summary>
    public class MsgIndication : MsgFeedSymbolBase
    {
        protected static readonly int BID;                // float
        protected static readonly int ASK;                // float
        protected static readonly int CLOSE;              // float

        public Property<double> Bid;
        public Property<double> Ask;
        public Property<double> Close;

        static MsgIndication() { SetFieldIndex(typeof(MsgIndication)); }
        public MsgIndication() : base() {}
        public MsgIndication(byte[] buffer, int offset) : base(buffer, offset) {}
        public MsgIndication(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) {}

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer,index);

            Get(BID, ref Bid);
            Get(ASK, ref Ask);
            Get(CLOSE, ref Close);
        }
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            // Layout: Bid +0, Ask +4, Close +8. Floats widen without rounding, so 1.1 reads back
            // as 1.100000023841858.
            int offset = index + base.OldSize(vTable);
            Bid = BitConverter.ToSingle(buff, offset);
            Ask = BitConverter.ToSingle(buff, offset + 4);
            Close = BitConverter.ToSingle(buff, offset + 8);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(BID, Bid);
            Set(ASK, Ask);
            Set(CLOSE, Close);

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);

            // Unlike Deserialize, no index is added; the three slots follow the base block
            // directly in o.
            int offset = base.OldSize(vTable);

            // Doubles are narrowed to float to fit the 4-byte slots, so precision beyond about
            // seven significant digits is lost.
            OldSetFloat(o, (Property<float>)(float)(double)Bid, offset);
            OldSetFloat(o, (Property<float>)(float)(double)Ask, offset + 4);
            OldSetFloat(o, (Property<float>)(float)(double)Close, offset + 8);

            return o;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.MARKET_INDICATION; } }

        public override void Clear()
        {
            base.Clear();

            Bid.Clear();
            Ask.Clear();
            Close.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 12 bytes = three 4-byte floats.
            return base.OldSize(vTable) + 12;
        }

        /// <summary>
        /// Copies the symbol, feed id and all three prices from the request message; the base
        /// default constructor runs implicitly first.
        /// </summary>
        public MsgIndication(MsgReqIndication msgReqIndication)
        {
            Symbol = msgReqIndication.Symbol;
            FeedID = msgReqIndication.FeedID;
            Bid = msgReqIndication.Bid;
            Ask = msgReqIndication.Ask;
            Close = msgReqIndication.Close;
        }
    }
}
