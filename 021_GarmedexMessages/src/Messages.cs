using System;
using System.Collections.Generic;
using System.Data;
using Garmedex.Types;
using ComponentAce.Compression.Libs.zlib;

namespace Garmedex.Messages
{
    #region Base Common Abstract Messages
    /// <summary>
    /// Text message carrying a user-scoped string; the fixed-offset layout appends a 512-byte text
    /// slot after the base user fields.
    /// </summary>
    public class MsgText : MsgUserBase
    {
        /// <summary>
        /// Zero here is only the initial value; SetFieldIndex in the static constructor is what
        /// gives each field constant its index.
        /// </summary>
        protected static readonly int TEXT = 0;

        /// <summary>
        /// Text
        /// </summary>
        public StringProperty Text;


        static MsgText()
        {
            // Must run before any instance serializes, otherwise every field constant stays zero
            // and all fields share one index.
            Message.SetFieldIndex(typeof(MsgText));
        }

        /// <summary>
        /// Default contructor
        /// </summary>
        public MsgText()
        {
        }

        /// <summary>
        /// Constructs the message from a buffer
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="offset">buffer offset</param>
        public MsgText(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        /// <summary>
        /// Constructs the message, using a buffer and a virtual table
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="offset">buffer offset</param>
        /// <param name="vTable">virtual table</param>
        public MsgText(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }


        /// <summary>
        /// Populate a DataRow with message attributes
        /// </summary>
        /// <param name="row">DataRow object</param>
        public override void Populate(System.Data.DataRow row)
        {
            // Base columns are filled first so the row carries user data alongside the text.
            base.Populate(row);

            row["Message"] = this.Text.Value;
        }

        /// <summary>
        /// Deserializes the message
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="index">buffer index</param>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            // The base fields are read first because Get resolves indexes against data the base
            // has already parsed.
            Get(TEXT, ref Text);

        }

        /// <summary>
        /// Deserializes the message, using a buffer and a virtual table
        /// </summary>
        /// <param name="buff">buffer that contains message</param>
        /// <param name="index">buffer index</param>
        /// <param name="vTable">virtual table</param>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            // The base class's own OldSize is used, not this class's override, so the offset
            // points just past the base fields to where this class's slot begins.
            int oldIdx = index + base.OldSize(vTable);
            // The text is read from a fixed 512-byte slot; a longer string cannot come from the
            // old layout.
            Text = OldGetString(buff, oldIdx, 512);
        }

        /// <summary>
        /// Serializes message
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TEXT, Text);

            return Data;
        }

        /// <summary>
        /// Serializes message, using virtual table
        /// </summary>
        /// <param name="vTable">virtual table</param>
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int oldIdx = base.OldSize(vTable);

            // The text is written into the same 512-byte slot that Deserialize reads; a longer
            // value must fit within that slot.
            OldSetString(buff, Text, oldIdx, 512);

            return buff;
        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.TEXT; }
        }

        public override string ToString()
        {
            // A cast to string gives the raw value, which may be null when the text was never set.
            return "TEXT|" + UserID + "|" + (string)Text;
        }

        /// <summary>
        /// Clears this message
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Text.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // Adds this class's 512-byte slot to the base size; derived classes use this sum to
            // find where their own fields start.
            return base.OldSize(vTable) + 512;
        }

    }

    #endregion


    #region message 25 TimeMessage

    /// <summary>
    /// Time message
    /// </summary>
    public class MsgTime : Message
    {
        /// <summary>
        /// Zero until SetFieldIndex assigns the real index in the static constructor.
        /// </summary>
        protected static readonly int TIME = 0;

        public Property<DateTime> Time;

        static MsgTime()
        {
            Message.SetFieldIndex(typeof(MsgTime));
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MsgTime()
            : base()
        {
        }

        /// <summary>
        /// Constructs the message from a buffer
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="offset">buffer offset</param>
        public MsgTime(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        /// <summary>
        /// Constructs the message, using a buffer and a virtual table
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="offset">buffer offset</param>
        /// <param name="vTable">virtual table</param>
        public MsgTime(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }


        /// <summary>
        /// Deserializes the message
        /// </summary>
        /// <param name="buffer">buffer that contains message</param>
        /// <param name="index">buffer index</param>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(TIME, ref Time);
        }

        /// <summary>
        /// Deserializes the message, using a buffer and a virtual table
        /// </summary>
        /// <param name="buff">buffer that contains message</param>
        /// <param name="index">buffer index</param>
        /// <param name="vTable">virtual table</param>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int oldIdx = index + base.OldSize(vTable);

            // The old layout stores time_t seconds at slot offset 20, after a 16-byte string and a
            // 4-byte int that are skipped here.
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, oldIdx + 20));
        }

        /// <summary>
        /// Serializes message
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TIME, Time);

            return Data;
        }

        /// <summary>
        /// Serializes message, using virtual table
        /// </summary>
        /// <param name="vTable">virtual table</param>
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int oldIdx = base.OldSize(vTable);

            // The first 20 bytes of the slot are written as an empty string and a zero so the time
            // lands at offset 20, where Deserialize expects it.
            OldSetString(buff, "", oldIdx, 16);
            OldSetInt(buff, 0, oldIdx + 16);
            OldSetDateTime(buff, Time, oldIdx + 20);

            return buff;
        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.TIME; }
        }

        /// <summary>
        /// Clears this message
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Time.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 16 string bytes, 4 int bytes and 4 time bytes make up the 24-byte slot.
            return base.OldSize(vTable) + 24;
        }
    }
    #endregion


    #region message 26 TradeMessage

    /// <summary>
    /// Symbol Trade message. The trade message is sent by a subscriptions server to value-added traders. The message delivers an 
    /// individual trade on a symbol, as well as a compilation of data that includes price change, volume weighted average price and side information.
    /// </summary>
    public class MsgTrade : MsgFeedSymbolBase, ICustomLoggable
    {
        #region fields
        /// <summary>
        /// All field constants start at zero and are set by reflection in SetFieldIndex; their
        /// declaration order presumably decides the indexes, so reordering them may change the wire
        /// format.
        /// </summary>
        protected static readonly int PRICE = 0;
        protected static readonly int SIZE = 0;
        protected static readonly int TIME = 0;
        protected static readonly int SIDE = 0;
        protected static readonly int CHANGE = 0;
        protected static readonly int VWAP = 0;
        protected static readonly int TICK = 0;
        protected static readonly int MARKETMAKER = 0;

        /// <summary>
        /// Trade price
        /// </summary>
        public Property<double> Price;

        /// <summary>
        /// Trade size, number of shares traded
        /// </summary>
        public Property<int> TradeSize;

        /// <summary>
        /// Trade time
        /// </summary>
        public Property<DateTime> Time;

        /// <summary>
        /// Trade side. Could be BID (aggressive), ASK (aggressive), or a crossing NEUTRAL side.
        /// </summary>
        public Property<int> Side;

        /// <summary>
        /// This character attribute indicates whether the trade was an up-tick (+), or a down-tick (-), or if the price has not changed 
        /// since the last trade (blank).
        /// </summary>
        public Property<char> Change;

        /// <summary>
        /// A calculated Volume Weighted Average Price based on all trades that occur on the current symbol on the current day. Calculations 
        /// of VWAP include trades collected outside of market hours.
        /// </summary>
        public Property<double> Vwap;

        /// <summary>
        /// This character attribute, sent from a conventional Level I subscriptions server, indicates the Execution Capability associated with the trade.
        /// </summary>
        public Property<STOCK_TICK> Tick;

        /// <summary>
        /// A flag that indicates whether or not the trade was a cross trade, opening trade, or included trades from market center exchanges.
        /// </summary>
        public StringProperty MarketMaker;

        #endregion

        static MsgTrade()
        {
            Message.SetFieldIndex(typeof(MsgTrade));
        }

        /// <summary>
        /// Returns a string representation of this TRADE message.
        /// </summary>
        /// <returns>The TRADE message formatted to a string.</returns>
        public override string ToString()
        {
            // Price is rounded to 4 places only for display, for example 12.345678 becomes
            // 12.3457.
            return base.ToString() + "|" + Time + "|" + (string)Symbol + "|" + Math.Round(Price, 4) + "|" + TradeSize;
        }

        /// <summary>
        /// Constructs a Trade message.
        /// </summary>
        public MsgTrade()
        {
        }

        /// <summary>
        /// Constructs a Trade message from a byte array.
        /// </summary>
        /// <param name="buffer">The byte array that contains a serialized Trade message.</param>
        /// <param name="offset">The starting offset in the buffer where this message is located.</param>
        public MsgTrade(byte[] buffer, int index) : base(buffer, index)
        {
        }

        /// <summary>
        /// Constructs a Trade message from a byte array and a virtual table.
        /// </summary>
        /// <param name="buffer">The byte array that contains a serialized Trade message.</param>
        /// <param name="offset">The starting offset in the buffer where this message is located.</param>
        /// <param name="vTable">The virtual table used to locate byte-offsets of the attributes.</param>
        public MsgTrade(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }


        /// <summary>
        /// Deserializes this message using the specified buffer and offset into that buffer.
        /// </summary>
        /// <param name="buffer">The buffer that contains data for this message.</param>
        /// <param name="index">The offset into the buffer where this message's data starts.</param>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(PRICE, ref Price);
            Get(SIZE, ref TradeSize);
            Get(TIME, ref Time);
            Get(SIDE, ref Side);
            Get(CHANGE, ref Change);
            Get(VWAP, ref Vwap);
            Get(TICK, ref Tick);
            Get(MARKETMAKER, ref MarketMaker);
        }


        /// <summary>
        /// Deserializes this message using the specified buffer, offset into that buffer, and virtual table which is used
        /// to locate attributes within the byte array byte offsets.
        /// </summary>
        /// <param name="buff">The byte array that contains this serialize message.</param>
        /// <param name="index">The offset into the byte array.</param>
        /// <param name="vTable">The virtual table which is used to locate attributes within the byte array's byte offsets.</param>
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int oldIdx = index + base.OldSize(vTable);

            // The old layout holds price as a 4-byte float, so it is rounded to 4 places to hide
            // float noise, for example 10.1f read as a double becomes 10.1.
            Price = Math.Round(BitConverter.ToSingle(buff, oldIdx), 4);
            TradeSize = BitConverter.ToInt32(buff, oldIdx + 4);
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, oldIdx + 8));
            Side = BitConverter.ToInt32(buff, oldIdx + 12);

            string s = OldGetString(buff, oldIdx + 16, 4);
            // An empty change slot leaves Change unset rather than holding a null character.
            if (s.Length > 0) Change = s.ToCharArray()[0];

            // VWAP is a 4-byte float at offset 20; bytes 24 to 27 are skipped on read and written
            // as zero.
            Vwap = BitConverter.ToSingle(buff, oldIdx + 20);
            Tick = (STOCK_TICK)BitConverter.ToInt32(buff, oldIdx + 28);
            MarketMaker = OldGetString(buff, oldIdx + 32, 8);
        }

        /// <summary>
        /// Serializes this message. Message data is populated in the protected Data  attribute.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(PRICE, Price);
            Set(SIZE, TradeSize);
            Set(TIME, Time);
            Set(SIDE, Side);
            Set(CHANGE, Change);
            Set(VWAP, Vwap);
            Set(TICK, Tick);
            Set(MARKETMAKER, MarketMaker);
            return Data;
        }

        /// <summary>
        /// Serializes this message  using the specified virtual table.
        /// </summary>
        /// <param name="vTable">The virtual table being used to locate the attributes within this message's byte representation.</param>
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int oldIdx = base.OldSize(vTable);
            // Price and VWAP are narrowed to float for the old layout, so precision beyond about 7
            // significant digits is lost.
            OldSetFloat(buff, (float)Price, oldIdx);
            OldSetInt(buff, TradeSize, oldIdx + 4);
            OldSetDateTime(buff, Time, oldIdx + 8);
            OldSetInt(buff, Side, oldIdx + 12);
            // Only the low byte of the char is written, so characters above 255 are truncated.
            buff[oldIdx + 16] = (byte)Change.Value;
            OldSetFloat(buff, (float)Vwap, oldIdx + 20);
            OldSetInt(buff, 0, oldIdx + 24);
            OldSetInt(buff, (int)Tick.Value, oldIdx + 28);
            // The market maker string is limited to the 8-byte slot at offset 32, which closes the
            // 40-byte slot.
            OldSetString(buff, MarketMaker, oldIdx + 32, 8);

            return buff;
        }

        public override void Populate(System.Data.DataRow row)
        {
            base.Populate(row);

            // Only the fields that are set are copied, so the row keeps its defaults for the rest.
            if (this.Price.IsSet) { row["price"] = this.Price.Value; }
            if (this.Time.IsSet) { row["time"] = this.Time.Value; }

        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.TRADE; }
        }

        /// <summary>
        /// Clears the message
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Price.Clear();
            TradeSize.Clear();
            Time.Clear();
            Side.Clear();
            Change.Clear();
            Vwap.Clear();
            Tick.Clear();
            MarketMaker.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // Price 4, size 4, time 4, side 4, change 4, VWAP 4, a reserved 4, tick 4 and market
            // maker 8 add up to 40 bytes.
            return base.OldSize(vTable) + 40;
        }

        #region ICustomLoggable Members

        bool ICustomLoggable.UseAdvancedLogging { get; set; }

        string ICustomLoggable.ToAdvString() { return base.ToAdvString(); }

        MessageDirection ICustomLoggable.Direction { get; set; }

        /// <summary>
        /// The explicit interface version writes symbol, price, time and size without checking
        /// IsSet, so any unset fields give default values.
        /// </summary>
        void ICustomLoggable.Populate(DataRow row)
        {
            base.Populate(row);

            row["symbol"] = Symbol.Value;
            row["price"] = Price.Value;
            row["time"] = Time.Value;
            row["size"] = TradeSize.Value;
        }
        #endregion
    }
    #endregion


    #region message 218 TraderDestinations
    /// <summary>
    /// Trader destinations message: each destination list arrives as a binary blob and is parsed
    /// into Destinations.
    /// </summary>
    public class MsgTraderDestinations : Message
    {
        protected static readonly int USERID = 0;
        protected static readonly int TRADERDESTINATIONS = 0;
        protected static readonly int HASALLDESTINATIONS = 0;
        protected static readonly int TRADERDESTINATIONSEX = 0;

        /// <summary>
        /// User ID (External)
        /// </summary>
        public Property<int> UserID;

        /// <summary>
        /// Original TraderDestinations blob
        /// </summary>
        public BinaryProperty TraderDestinations;

        /// <summary>
        /// Whether all destinations are included
        /// </summary>
        public Property<bool> HasAllDestinations;

        /// <summary>
        /// Original TraderDestinations blob, extended format
        /// </summary>
        public BinaryProperty TraderDestinationsEx;

        /// <summary>
        /// Parsed TraderDestinations
        /// </summary>
        public List<TraderDestination> Destinations;


        static MsgTraderDestinations() { Message.SetFieldIndex(typeof(MsgTraderDestinations)); }


        public MsgTraderDestinations() : base() { }
        public MsgTraderDestinations(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgTraderDestinations(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }


        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(USERID, ref UserID);
            Get(TRADERDESTINATIONS, ref TraderDestinations);
            // Both blobs add to the same Destinations list, so standard and extended records end
            // up combined.
            DeBlobify(TraderDestinations, false);
            Get(HASALLDESTINATIONS, ref HasAllDestinations);
            Get(TRADERDESTINATIONSEX, ref TraderDestinationsEx);
            DeBlobify(TraderDestinationsEx, true);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(USERID, UserID);
            Set(TRADERDESTINATIONS, TraderDestinations);
            Set(HASALLDESTINATIONS, HasAllDestinations);
            Set(TRADERDESTINATIONSEX, TraderDestinationsEx);

            return Data;
        }

        private void DeBlobify(BinaryProperty blob, bool isEx)
        {
            // A blob shorter than 4 bytes, or one that is unset, has no size header and is
            // skipped.
            if (blob.Size() < 4) return;

            // The first int gives the logical end of the records; parsing begins at byte 8, so the
            // header is 8 bytes.
            int size = BitConverter.ToInt32(blob, 0);
            int length = blob.Value.Length;
            // A standard record is 172 bytes; an extended record has 64 more bytes for the long
            // FIX tags, giving 236.
            int recordSize = 172 + (isEx ? 64 : 0);

            if (Destinations == null)
                Destinations = new List<TraderDestination>();

            int offset = 8;
            // The loop stops at the declared size or at the last whole record that fits in the
            // array, so a header that overstates the size cannot cause a read past the end. For
            // example, size 352 with 172-byte records parses records at offsets 8 and 180.
            while (offset < size && offset + recordSize <= length)
            {
                TraderDestination destination = new TraderDestination();
                destination.FeedID.BWFeedID = (FeedId)BitConverter.ToInt32(blob, offset);
                destination.FeedID.FeedFixVal = OldGetString(blob, offset + 4, 16);
                destination.FeedID.FeedName = OldGetString(blob, offset + 20, 16);
                destination.OrderType.BWOrderType = (Garmedex.Types.OrderType)BitConverter.ToInt32(blob, offset + 36);
                // The FIX values are single raw bytes that are widened to char.
                destination.OrderType.OrderTypeFixVal = (char)blob.Value[offset + 40];
                destination.OrderType.OrderTypeName = OldGetString(blob, offset + 41, 16);
                destination.TIF.BWTIF = (TIMEOUT)BitConverter.ToInt32(blob, offset + 60);
                destination.TIF.TIFFixVal = (char)blob.Value[offset + 64];
                destination.TIF.TIFName = OldGetString(blob, offset + 65, 8);
                destination.Exchanges = OldGetString(blob, offset + 76, 64);
                destination.ExFIXTags = OldGetString(blob, offset + 140, 32);
                if (isEx)
                    destination.ExLongFIXTags = OldGetString(blob, offset + 172, 64);

                Destinations.Add(destination);

                offset += recordSize;
            }
        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.TRADER_DESTINATIONS; }
        }

        public override void Clear()
        {
            base.Clear();
            UserID.Clear();
            TraderDestinations.Clear();
            HasAllDestinations.Clear();
            TraderDestinationsEx.Clear();
            // Set to null, not emptied, so the next DeBlobify call allocates a fresh list.
            Destinations = null;
        }
    }

    /// <summary>
    /// Represents an individual destination in trader's whitelist
    /// </summary>
    public class TraderDestination
    {
        public FEED FeedID;
        public ORDERTYPE OrderType;
        public TIF TIF;
        public string Exchanges;
        public string ExFIXTags;
        public string ExLongFIXTags;
    }
    #endregion


    #region message 242 UseCompression
    /// <summary>
    /// Compression toggle; in the old layout the flag sits after a 20-byte gap.
    /// </summary>
    public class MsgUseCompression : Message
    {
        // The amount of difference between the Old and New formats
        private const int NEW_FORMAT_MESSAGE_DELTA = 20;


        protected static readonly int USECOMPRESSION = 0;

        /// <summary>
        /// Whether to use zlib compression when passing byte[] to clients and servers.
        /// </summary>
        public Property<bool> UseCompression;


        static MsgUseCompression() { Message.SetFieldIndex(typeof(MsgUseCompression)); }


        public MsgUseCompression() : base() { }
        public MsgUseCompression(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgUseCompression(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }


        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.USE_COMPRESSION; }
        }

        public override void Clear()
        {
            base.Clear();
            UseCompression.Clear();
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(USECOMPRESSION, ref UseCompression);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(USECOMPRESSION, UseCompression);

            return Data;
        }


        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);

            // The flag is written after skipping the 20-byte gap, and those gap bytes are not
            // written here.
            OldSetInt(buff, UseCompression ? 1 : 0, base.OldSize(vTable) + NEW_FORMAT_MESSAGE_DELTA);

            return buff;
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int oldIdx = index + base.OldSize(vTable) + NEW_FORMAT_MESSAGE_DELTA;
            // Any positive value reads as true; zero or a negative value reads as false.
            UseCompression = BitConverter.ToInt32(buff, oldIdx) > 0;
        }

        protected override int OldSize(bool vTable)
        {
            // 4 bytes for the flag plus the 20-byte gap.
            return base.OldSize(vTable) + 4 + NEW_FORMAT_MESSAGE_DELTA;
        }
    }
    #endregion


    #region message 20 VolumeMessage

    /// <summary>
    /// SymbolBase Volume message. Encodes the potential size either side of the market (Bid or Ask side vs. buy side or sell side of a given security). This message is triggered from the timesale of the symbol.
    /// </summary>
    public class MsgVolume : MsgFeedSymbolBase
    {
        protected static readonly int VOLUME = 0;
        protected static readonly int PERIOD = 0;
        protected static readonly int HELD = 0;

        /// <summary>
        /// Volume 
        /// </summary>
        public Property<uint> Volume;

        /// <summary>
        /// The period in time attribute for stock volume messages can be OPEN, CLOSE, and INTRA.
        /// </summary>
        public StringProperty Period;

        /// <summary>
        /// In the absence of transaction volume to base a Volume message from, ISLD delivers markets moves (Held Messages) to indicate some market volume may have occurred. The this attribute can be either true if the volume message is attributable to a transaction, or False if the system generated the volume message due to a market move not associated directly with a transaction.
        /// </summary>
        public Property<bool> Held;


        static MsgVolume() { Message.SetFieldIndex(typeof(MsgVolume)); }


        public MsgVolume() : base() { }
        public MsgVolume(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgVolume(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }


        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(VOLUME, ref Volume);
            Get(PERIOD, ref Period);
            Get(HELD, ref Held);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int oldIdx = index + base.OldSize(vTable);

            // Volume is unsigned, so values above int.MaxValue survive the round trip.
            Volume = BitConverter.ToUInt32(buff, oldIdx);
            Period = OldGetString(buff, oldIdx + 4, 4);
            // Held is true only when the stored int is positive.
            Held = BitConverter.ToInt32(buff, oldIdx + 8) > 0;
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(VOLUME, Volume);
            Set(PERIOD, Period);
            Set(HELD, Held);

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int oldIdx = base.OldSize(vTable);
            OldSetUInt(buff, Volume, oldIdx);
            OldSetString(buff, Period, oldIdx + 4, 4);
            OldSetInt(buff, Held ? 1 : 0, oldIdx + 8);
            return buff;
        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.VOLUME; }
        }

        public override void Clear()
        {
            base.Clear();
            Volume.Clear();
            Period.Clear();
            Held.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // Volume 4, period 4 and held 4 make 12 bytes.
            return base.OldSize(vTable) + 12;
        }

    }
    #endregion

}
