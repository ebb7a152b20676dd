/*
 * Holds an exchange imbalance update for one symbol. The update covers imbalance, total and paired
 * share volumes, reference and clearing prices, initial snapshot values, regulatory imbalance
 * figures and the previous day's close. Serialize and the two-argument Deserialize move every
 * field through the indexed Get/Set scheme. ToByteArray and the vTable Deserialize use a 48-byte
 * fixed-offset block placed after the base block, whose size base.OldSize supplies. Prices are
 * doubles in memory but 4-byte floats in the fixed-offset block, so they lose precision on that
 * path. A second constructor turns a MsgReqImbalance into this feed message by field assignment.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgImbalance : MsgFeedSymbolBase
    {
        protected static readonly int TIME;                     // DateTime
        protected static readonly int IMBALANCEVOLUME;          // int32 - shares
        protected static readonly int TOTALVOLUME;              // int32 - shares
        protected static readonly int PAIREDVOLUME;             // int32 - shares
        protected static readonly int REFERENCEPRICE;           // float
        protected static readonly int INITTIME;                 // DateTime
        protected static readonly int INITIMBALANCEVOLUME;      // int32 - shares
        protected static readonly int REGIMBALANCE;             // StringProperty - "B" or "S"
        protected static readonly int INITREGIMBALANCE;         // int32 - shares
        protected static readonly int CURRREGIMBALANCE;         // int32 - shares
        protected static readonly int CLEARINGPRICE;            // float
        protected static readonly int CLOSINGONLYCLEARINGPRICE; // float
        protected static readonly int PREVDAYCLOSE;             // float

        public Property<DateTime> Time;
        public Property<int> ImbalanceVolume;
        public Property<int> TotalVolume;
        public Property<int> PairedVolume;
        public Property<double> ReferencePrice;
        public Property<DateTime> InitTime;
        public Property<int> InitImbalanceVolume;
        public StringProperty RegImbalance;
        public Property<int> InitRegImbalance;
        public Property<int> CurrRegImbalance;
        public Property<double> ClearingPrice;
        public Property<double> ClosingOnlyClearingPrice;
        public Property<double> PrevDayClose;

        static MsgImbalance() { SetFieldIndex(typeof(MsgImbalance)); }
        public MsgImbalance() : base() {}
        public MsgImbalance(byte[] buffer, int offset) : base(buffer, offset) {}
        public MsgImbalance(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) {}

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(TIME, ref Time);
            Get(IMBALANCEVOLUME, ref ImbalanceVolume);
            Get(TOTALVOLUME, ref TotalVolume);
            Get(PAIREDVOLUME, ref PairedVolume);
            Get(REFERENCEPRICE, ref ReferencePrice);
            Get(INITTIME, ref InitTime);
            Get(INITIMBALANCEVOLUME, ref InitImbalanceVolume);
            Get(REGIMBALANCE, ref RegImbalance);
            Get(INITREGIMBALANCE, ref InitRegImbalance);
            Get(CURRREGIMBALANCE, ref CurrRegImbalance);
            Get(CLEARINGPRICE, ref ClearingPrice);
            Get(CLOSINGONLYCLEARINGPRICE, ref ClosingOnlyClearingPrice);
            Get(PREVDAYCLOSE, ref PrevDayClose);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            // The 48-byte block is read in 4-byte slots from here: Time +0, the three volumes
            // +4/+8/+12, ReferencePrice +16, InitTime +20, InitImbalanceVolume +24, RegImbalance
            // as 4-byte text +28, the two regulatory values +32/+36, and the clearing prices
            // +40/+44.
            int offset = index + base.OldSize(vTable);

            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset));
            ImbalanceVolume = BitConverter.ToInt32(buff, offset + 4);
            TotalVolume = BitConverter.ToInt32(buff, offset + 8);
            PairedVolume = BitConverter.ToInt32(buff, offset + 12);
            // Floats are widened to double without rounding, so a price stored as 10.1 reads back
            // as 10.100000381469727.
            ReferencePrice = BitConverter.ToSingle(buff, offset + 16);
            InitTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 20));
            InitImbalanceVolume = BitConverter.ToInt32(buff, offset + 24);
            // RegImbalance gets only a 4-byte text slot, the same width ToByteArray writes.
            RegImbalance = OldGetString(buff, offset + 28, 4);
            InitRegImbalance = BitConverter.ToInt32(buff, offset + 32);
            CurrRegImbalance = BitConverter.ToInt32(buff, offset + 36);
            ClearingPrice = BitConverter.ToSingle(buff, offset + 40);
            ClosingOnlyClearingPrice = BitConverter.ToSingle(buff, offset + 44);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TIME, Time);
            Set(IMBALANCEVOLUME, ImbalanceVolume);
            Set(TOTALVOLUME, TotalVolume);
            Set(PAIREDVOLUME, PairedVolume);
            Set(REFERENCEPRICE, ReferencePrice);
            Set(INITTIME, InitTime);
            Set(INITIMBALANCEVOLUME, InitImbalanceVolume);
            Set(REGIMBALANCE, RegImbalance);
            Set(INITREGIMBALANCE, InitRegImbalance);
            Set(CURRREGIMBALANCE, CurrRegImbalance);
            Set(CLEARINGPRICE, ClearingPrice);
            Set(CLOSINGONLYCLEARINGPRICE, ClosingOnlyClearingPrice);
            Set(PREVDAYCLOSE, PrevDayClose);

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);

            // The offset comes straight from base.OldSize without the index that Deserialize adds,
            // so the block sits right after the base block in o.
            int offset = base.OldSize(vTable);

            OldSetDateTime(o, Time, offset);
            OldSetInt(o, ImbalanceVolume, offset + 4);
            OldSetInt(o, TotalVolume, offset + 8);
            OldSetInt(o, PairedVolume, offset + 12);
            // Each double is narrowed to float to fit its slot, keeping only about seven
            // significant digits; 10.1 becomes 10.100000381469727 when read back.
            OldSetFloat(o, (Property<float>)(float)(double)ReferencePrice, offset + 16);
            OldSetDateTime(o, InitTime, offset + 20);
            OldSetInt(o, InitImbalanceVolume, offset + 24);
            OldSetString(o, RegImbalance, offset + 28, 4);
            OldSetInt(o, InitRegImbalance, offset + 32);
            OldSetInt(o, CurrRegImbalance, offset + 36);
            OldSetFloat(o, (Property<float>)(float)(double)ClearingPrice, offset + 40);
            OldSetFloat(o, (Property<float>)(float)(double)ClosingOnlyClearingPrice, offset + 44);

            return o;
        }

        /// <summary>
        /// The type is fixed and does not depend on the historical data server flag.
        /// </summary>
        public override CS_MESSAGE Type { get { return CS_MESSAGE.NYSE_MARKET_IMBALANCE; } }

        public override void Clear()
        {
            base.Clear();

            Time.Clear();
            ImbalanceVolume.Clear();
            TotalVolume.Clear();
            PairedVolume.Clear();
            ReferencePrice.Clear();
            InitTime.Clear();
            InitImbalanceVolume.Clear();
            RegImbalance.Clear();
            InitRegImbalance.Clear();
            CurrRegImbalance.Clear();
            ClearingPrice.Clear();
            ClosingOnlyClearingPrice.Clear();
            PrevDayClose.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 48 bytes = twelve 4-byte slots ending at +44. PrevDayClose has no slot here, so it
            // travels only in the indexed format.
            return base.OldSize(vTable) + 48;
        }

        /// <summary>
        /// Builds the feed message from a request-side imbalance message. The parameterless base
        /// constructor runs implicitly first, and only the fields assigned below are taken over.
        /// </summary>
        public MsgImbalance(MsgReqImbalance msgReqImbalance)
        {
            Symbol = msgReqImbalance.Symbol;
            FeedID = msgReqImbalance.FeedID;
            Time = msgReqImbalance.Time;
            ImbalanceVolume = msgReqImbalance.ImbalanceVolume;
            TotalVolume = msgReqImbalance.TotalVolume;
            PairedVolume = msgReqImbalance.PairedVolume;
            ReferencePrice = msgReqImbalance.ReferencePrice;
            InitTime = msgReqImbalance.InitTime;
            InitImbalanceVolume = msgReqImbalance.InitImbalanceVolume;
            RegImbalance = msgReqImbalance.RegImbalance;
            ClearingPrice = msgReqImbalance.ClearingPrice;
            ClosingOnlyClearingPrice = msgReqImbalance.ClosingOnlyClearingPrice;
        }
    }
}
