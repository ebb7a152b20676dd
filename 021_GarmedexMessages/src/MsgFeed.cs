using System;

using Garmedex.Messages;

namespace Garmedex.Messages
{
    /// <summary>
    /// MsgLevel0 are EDGE/Black Box Calculation messages and are generated
    /// only from within the Server itself, these are NOT inbound messages.
    /// These messages are found in on the CS_LEVEL0 stock.
    /// </summary>
    public class MsgLevel0 : MsgFeedSymbolBase
    {
        /// <summary>
        /// Runs once per type, before the first instance is made, so SetFieldIndex has seen this
        /// type before any Get or Set call uses the indices below.
        /// </summary>
        static MsgLevel0()
        {
            SetFieldIndex(typeof(MsgLevel0));
        }

        #region support vars
        protected static readonly int LASTPRICE = -1;
        protected static readonly int HISTORICALVOL = -1;
        protected static readonly int BETA = -1;
        protected static readonly int DELTA = -1;
        protected static readonly int IMPLIEDVOL = -1;
        protected static readonly int TIME = -1;
        #endregion support vars

        #region properties

        /// <summary>
        /// Last Stock Price.
        /// </summary>
        public Property<double> LastPrice;

        /// <summary>
        /// Volatility
        /// </summary>
        public Property<double> HistoricalVol;

        /// <summary>
        /// Beta
        /// </summary>
        public Property<double> Beta;

        /// <summary>
        /// Delta
        /// </summary>
        public Property<double> Delta;

        /// <summary>
        /// Implied Volatility
        /// </summary>
        public Property<double> ImpliedVol;

        /// <summary>
        /// Time of the last calculations.
        /// </summary>
        public Property<DateTime> Time;


        #endregion properties


        #region standard methods

        public MsgLevel0() : base() { }
        public MsgLevel0(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgLevel0(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        /// <summary>
        /// Field-index form. Each Get reads one property by its index, and the order of the calls
        /// has no effect on the wire layout.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(LASTPRICE, ref LastPrice);
            Get(HISTORICALVOL, ref HistoricalVol);
            Get(BETA, ref Beta);
            Get(DELTA, ref Delta);
            Get(IMPLIEDVOL, ref ImpliedVol);
            Get(TIME, ref Time);
        }

        /// <summary>
        /// Fixed layout, 24 bytes after the base part: five floats at 0, 4, 8, 12 and 16, then a
        /// 32-bit time at 20. The offset adds index because the message may start partway into
        /// buff.
        /// </summary>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);

            // Only the price is rounded, to strip single-to-double noise. For example, 12.3456
            // stored as a float reads back as 12.34560012... and rounds to 12.3456. The other
            // values keep float precision.
            LastPrice = Math.Round(BitConverter.ToSingle(buff, offset), 4);
            HistoricalVol = BitConverter.ToSingle(buff, offset + 4);
            Beta = BitConverter.ToSingle(buff, offset + 8);
            Delta = BitConverter.ToSingle(buff, offset + 12);
            ImpliedVol = BitConverter.ToSingle(buff, offset + 16);
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 20));

        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(LASTPRICE, LastPrice);
            Set(HISTORICALVOL, HistoricalVol);
            Set(BETA, Beta);
            Set(DELTA, Delta);
            Set(IMPLIEDVOL, ImpliedVol);
            Set(TIME, Time);
            return Data;
        }


        /// <summary>
        /// Offsets start at base.OldSize with no index, because base.ToByteArray returns a buffer
        /// that begins with this message.
        /// </summary>
        public override byte[] ToByteArray(bool vTable)
        {
            // Any exception here is written to the console and null is returned, so callers must
            // check for null.
            try
            {
                byte[] buff = base.ToByteArray(vTable);
                int offset = base.OldSize(vTable);
                // The doubles are narrowed to float, so a round trip through this layout keeps
                // only about 7 significant digits.
                OldSetFloat(buff, (float)LastPrice, offset);
                OldSetFloat(buff, (float)HistoricalVol, offset + 4);
                OldSetFloat(buff, (float)Beta, offset + 8);
                OldSetFloat(buff, (float)Delta, offset + 12);
                OldSetFloat(buff, (float)ImpliedVol, offset + 16);
                OldSetDateTime(buff, Time, offset + 20);
                return buff;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return null;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.LEVEL_ZERO; }
        }

        public override void Clear()
        {
            base.Clear();
            LastPrice.Clear();
            HistoricalVol.Clear();
            Beta.Clear();
            Delta.Clear();
            ImpliedVol.Clear();
            Time.Clear();
        }

        /// <summary>
        /// 24 = five 4-byte floats plus one 4-byte time. This must change together with the offsets
        /// in Deserialize and ToByteArray.
        /// </summary>
        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 24;
        }
        #endregion standard methods
    }


    /// <summary>
    /// This is a 'high-level' view of the Market Depth (i.e. NSDQ/ARCA social (CS_LEVEL1)).
    /// These messages report the Best Bid and Ask, i.e. the highest price someone
    /// is willing to buy a stock for and the lowest price someone is willing sell a
    /// stock for. This is commonly referred to as the Inside Market. It has been
    /// the main service connection provided to Level 1 users.
    /// </summary>
    public class MsgLevel1 : MsgFeedSymbolBase
    {
        static MsgLevel1()
        {
            SetFieldIndex(typeof(MsgLevel1));
        }

        #region support vars
        protected static readonly int BID = -1;
        protected static readonly int BIDSIZE = -1;
        protected static readonly int ASK = -1;
        protected static readonly int ASKSIZE = -1;
        protected static readonly int ASKPARTICIPANTID = -1;
        protected static readonly int TIME = -1;
        protected static readonly int TICK = -1;
        protected static readonly int SPECIALASK = -1;
        protected static readonly int SHORTSALERESTRICTION = -1;
        protected static readonly int BIDPARTICIPANTID = -1;
        #endregion support vars

        #region properties

        /// <summary>
        /// Best Bid - highest price someone is willing to buy a stock for.
        /// </summary>
        public Property<double> Bid;

        /// <summary>
        /// Bid size, in shares.
        /// sometimes this is a price * 100 = quantity
        /// </summary>
        public Property<Int32> BidSize;

        /// <summary>
        /// Best Ask - lowest price someone is willing to sell a stock for.
        /// </summary>
        public Property<double> Ask;

        /// <summary>
        /// Ask size, in shares.
        /// sometimes this is price * 100 = quantity
        /// </summary>
        public Property<Int32> AskSize;

        /// <summary>
        /// id of the participantAsk (MasterName)
        /// AKA MasterName in bestbid/ask protocol
        /// </summary>
        public Property<char> AskParticipantID;

        /// <summary>
        /// Time stamp of the last update to the Bid or Ask
        /// </summary>
        public Property<DateTime> Time;

        /// <summary>
        /// Tick Indicator - Last trade data, see STOCK_TICK.
        /// </summary>
        /// <remarks>
        /// WARNING: This was type Char previously, it is now type STOCK_TICK
        /// </remarks>
        public Property<STOCK_TICK> Tick;

        /// <summary>
        /// Special Ask - 
        /// Level2 special quotes designated with a non-zero value
        /// This indicator will be added to help with Quick Surf.
        /// </summary>
        /// <remarks>
        /// This value is normally used internally only
        /// </remarks>
        public Property<Int32> SpecialAsk;

        /// <summary>
        /// Short Sale Restrictions - Bestbid/ask defined meanings.
        /// </summary>
        public Property<char> ShortSaleRestriction;

        public Property<char> BidParticipantID;

        #endregion properties

        #region standard methods

        public MsgLevel1()
            : base()
        {

        }

        public MsgLevel1(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgLevel1(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(BID, ref Bid);
            Get(BIDSIZE, ref BidSize);
            Get(ASK, ref Ask);
            Get(ASKSIZE, ref AskSize);
            Get(ASKPARTICIPANTID, ref AskParticipantID);
            Get(TIME, ref Time);
            Get(TICK, ref Tick);
            Get(SPECIALASK, ref SpecialAsk);
            Get(SHORTSALERESTRICTION, ref ShortSaleRestriction);
            Get(BIDPARTICIPANTID, ref BidParticipantID);
        }

        /// <summary>
        /// Fixed layout, 40 bytes: Bid at 0, BidSize at 4, a 1-char name slot at 8, Ask at 12,
        /// AskSize at 16, a 1-char name slot at 20, two ints at 24 and 28, Tick at 32, SpecialAsk
        /// at 36. The participant IDs, Time and ShortSaleRestriction are not read from this form.
        /// </summary>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);

            // Rounded to 4 decimals to remove float-to-double noise, as for the Level0 price.
            Bid = Math.Round(BitConverter.ToSingle(buff, offset), 4);
            BidSize = BitConverter.ToInt32(buff, offset + 4);

            Ask = Math.Round(BitConverter.ToSingle(buff, offset + 12), 4);
            AskSize = BitConverter.ToInt32(buff, offset + 16);

            Tick = (STOCK_TICK)BitConverter.ToInt32(buff, offset + 32);
            SpecialAsk = BitConverter.ToInt32(buff, offset + 36);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(BID, this.Bid);
            Set(BIDSIZE, this.BidSize);
            Set(ASK, Ask);
            Set(ASKSIZE, AskSize);
            Set(ASKPARTICIPANTID, AskParticipantID);
            Set(TIME, Time);
            Set(TICK, Tick);
            Set(SPECIALASK, SpecialAsk);
            Set(SHORTSALERESTRICTION, ShortSaleRestriction);
            Set(BIDPARTICIPANTID, BidParticipantID);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            OldSetFloat(buff, (float)Bid, offset);
            OldSetInt(buff, BidSize, offset + 4);
            // This slot and the ones at 20, 24 and 28 are always written as empty or zero.
            // Participant IDs and Time survive only the field-index form.
            OldSetString(buff, "", offset + 8, 1);  // strMasterNameBid
            OldSetFloat(buff, (float)Ask, offset + 12);
            OldSetInt(buff, AskSize, offset + 16);
            OldSetString(buff, "", offset + 20, 1); // strMasterNameBid
            OldSetInt(buff, 0, offset + 24);        // time - not used anymore
            OldSetInt(buff, 0, offset + 28);        // time - not used anymore
            // Tick is stored as its 32-bit enum value, and Deserialize casts it back the same way.
            OldSetInt(buff, (Int32)Tick.Value, offset + 32);
            OldSetInt(buff, SpecialAsk, offset + 36);

            return buff;
        }

        /// <summary>
        // CS_MESSAGE type
        /// </summary>
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.LEVEL1; }
        }

        public override void Clear()
        {
            base.Clear();
            Bid.Clear();
            BidSize.Clear();
            Ask.Clear();
            AskSize.Clear();
            AskParticipantID.Clear();
            Time.Clear();
            Tick.Clear();
            SpecialAsk.Clear();
            ShortSaleRestriction.Clear();
            BidParticipantID.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 40 = ten 4-byte slots, offsets 0 through 36.
            return base.OldSize(vTable) + 40;
        }

        public override string ToString()
        {
            return "L1|" + (string)Symbol + "|" + Math.Round(Bid, 4) + "x" + Math.Round(Ask, 4);
        }
        #endregion standard methods
    }


    /// <summary>
    /// Level2 - Full access into the CS_LEVEL2 Order Book.
    /// </summary>
    public class MsgLevel2 : MsgFeedSymbolBase
    {
        static MsgLevel2()
        {
            SetFieldIndex(typeof(MsgLevel2));
        }

        #region support vars
        protected static readonly int ECNORDER = -1;
        protected static readonly int BID = -1;
        protected static readonly int BIDSIZE = -1;
        protected static readonly int ASK = -1;
        protected static readonly int ASKSIZE = -1;
        protected static readonly int MARKETMAKER = -1;
        protected static readonly int TIME = -1;
        #endregion support vars

        #region properties

        /// <summary>
        /// Order in which the ECN participants placed the quote.
        /// </summary>
        public Property<Int32> EcnOrder;

        /// <summary>
        /// Best bid price for that particular ECN/MM.
        /// </summary>
        public Property<double> Bid;

        /// <summary>
        /// Bid size, in shares.
        /// </summary>
        public Property<Int32> BidSize;

        /// <summary>
        /// Best ask price for that particular ECN/MM.
        /// </summary>
        public Property<double> Ask;

        /// <summary>
        /// Ask size, in shares.
        /// </summary>
        public Property<Int32> AskSize;

        /// <summary>
        /// Market maker/ECN Participant.
        /// </summary>
        public StringProperty MarketMaker;

        /// <summary>
        /// Time of Bid/Ask update.
        /// </summary>
        public Property<DateTime> Time;

        #endregion properties


        #region standard methods

        public MsgLevel2()
            : base()
        {
        }

        public MsgLevel2(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgLevel2(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {

        }

        /// <summary>
        /// base.Deserialize must run first so that FeedID is set before the feed-11 size checks
        /// below.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(ECNORDER, ref EcnOrder);
            Get(BID, ref Bid);
            Get(BIDSIZE, ref BidSize);
            // auto scale CS_LEVEL2 Nasdaq sizes
            if ((int)FeedID == 11)
            {
                // Feed 11 carries sizes in lots of 100. A wire value of 5 becomes 500 shares in
                // memory, and Serialize divides by 100 again.
                BidSize = BidSize * 100;
            }
            Get(ASK, ref Ask);
            Get(ASKSIZE, ref AskSize);
            // auto scale CS_LEVEL2 Nasdaq sizes
            if ((int)FeedID == 11)
            {
                AskSize = AskSize * 100;
            }
            Get(MARKETMAKER, ref MarketMaker);
            Get(TIME, ref Time);
        }

        /// <summary>
        /// Fixed layout, 28 bytes: EcnOrder at 0, Bid at 4, BidSize at 8, Ask at 12, AskSize at 16,
        /// then an 8-char MarketMaker at 20. Time is not part of this form.
        /// </summary>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            EcnOrder = BitConverter.ToInt32(buff, offset);

            Bid = Math.Round(BitConverter.ToSingle(buff, offset + 4), 4);
            BidSize = BitConverter.ToInt32(buff, offset + 8);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                BidSize = BidSize * 100;
            }

            Ask = Math.Round(BitConverter.ToSingle(buff, offset + 12), 4);
            AskSize = BitConverter.ToInt32(buff, offset + 16);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                AskSize = AskSize * 100;
            }

            MarketMaker = OldGetString(buff, offset + 20, 8);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(ECNORDER, EcnOrder);
            Set(BID, Bid);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                // Division truncates, so a size that is not a multiple of 100 loses its remainder.
                // For example, 550 goes out as 5 and reads back as 500.
                Property<int> tempBidSize = BidSize / 100;
                Set(BIDSIZE, tempBidSize);
            }
            else
            {
                Set(BIDSIZE, BidSize);
            }
            Set(ASK, Ask);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                Property<int> tempAskSize = AskSize / 100;
                Set(ASKSIZE, tempAskSize);
            }
            else
            {
                Set(ASKSIZE, AskSize);
            }
            Set(MARKETMAKER, MarketMaker);
            Set(TIME, Time);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            OldSetInt(buff, EcnOrder, offset);
            OldSetFloat(buff, (float)Bid, offset + 4);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                // Same scaling as Serialize. The layout must stay symmetric with Deserialize,
                // which multiplies by 100 for feed 11.
                OldSetInt(buff, BidSize / 100, offset + 8);
            }
            else
            {
                OldSetInt(buff, BidSize, offset + 8);
            }
            OldSetFloat(buff, (float)Ask, offset + 12);
            // auto scale CS_LEVEL2 Nasdaq (feedId 11) sizes
            if ((int)FeedID == 11)
            {
                OldSetInt(buff, AskSize / 100, offset + 16);
            }
            else
            {
                OldSetInt(buff, AskSize, offset + 16);
            }
            // MarketMaker is limited to the 8 chars of its slot.
            OldSetString(buff, MarketMaker, offset + 20, 8);
            return buff;
        }


        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.LEVEL2; }
        }

        public override void Clear()
        {
            base.Clear();
            EcnOrder.Clear();
            Bid.Clear();
            BidSize.Clear();
            Ask.Clear();
            AskSize.Clear();
            MarketMaker.Clear();
            Time.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 28 = five 4-byte values plus the 8-char MarketMaker.
            return base.OldSize(vTable) + 28;
        }
        #endregion standard methods
    }
}
