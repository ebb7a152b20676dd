/*
 * Carries a crossed-market notice for a symbol: a time, a bid and an ask. It supports two
 * encodings: the indexed slots handled by Get and Set, and a fixed layout selected by the vTable
 * overloads. In that layout, ToByteArray and the three-argument Deserialize place the three values
 * right after the base's OldSize bytes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Garmedex.Messages
{
    public class MsgCrossed : MsgFeedSymbolBase
    {
        #region Fields

        protected static readonly int TIME;
        protected static readonly int BID;
        protected static readonly int ASK;
        
        #endregion

        public Property<DateTime> Time;
        public Property<double> Bid;
        public Property<double> Ask;

        static MsgCrossed()
        {
            SetFieldIndex(typeof(MsgCrossed));
        }
        
        public MsgCrossed() { }
        
        public MsgCrossed(byte[] buffer, int offset) : base(buffer, offset) { }
        
        public MsgCrossed(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(TIME, ref Time);
            Get(BID, ref Bid);
            Get(ASK, ref Ask);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int offset = index + base.OldSize(vTable);

            // Fixed layout: a 32-bit time value, then bid and ask as 4-byte floats, so the doubles
            // lose precision. If the base OldSize were 20, time would sit at bytes 20 to 23, bid
            // at 24 to 27 and ask at 28 to 31.
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset)); offset += 4;
            Bid = BitConverter.ToSingle(buff, offset); offset += 4;
            Ask = BitConverter.ToSingle(buff, offset); offset += 4;
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TIME, Time);
            Set(BID, Bid);
            Set(ASK, Ask);
            
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            // The buffer must already hold the 12 bytes this class adds to OldSize, and the
            // offsets here must match the reads in the three-argument Deserialize.
            byte[] buffer = base.ToByteArray(vTable);

            int offset = base.OldSize(vTable);

            OldSetDateTime(buffer, Time, offset);
            OldSetFloat(buffer, (float)Bid, offset + 4);
            OldSetFloat(buffer, (float)Ask, offset + 8);

            return buffer;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.CROSSED; } }

        public override void Clear()
        {
            base.Clear();
            Time.Clear();
            Bid.Clear();
            Ask.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 12 bytes: 4 for the time and 4 each for bid and ask.
            return base.OldSize(vTable) + 12;
        }
    }
}
