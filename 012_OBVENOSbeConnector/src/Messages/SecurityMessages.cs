namespace OBVENO.SbeConnector.Messages
{
    /// <summary>RequestId (8) at 0, SecurityId (8) at 8, Code (6) at 16, Exchange (12) at 22.</summary>
    public sealed class SecurityListRequest : SbeMessage
    {
        public const ushort BlockLength = 34;
        public const ushort TemplateId = 20;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const int CodeLength = 6;
        public const int ExchangeLength = 12;

        public SecurityListRequest() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }
        public long SecurityId { get => I64(8); set => I64(8, value); }
        public int GetCode(byte[] dst, int dstOffset) => GetChars(16, CodeLength, dst, dstOffset);
        public void SetCode(byte[] src, int srcOffset) => SetChars(16, CodeLength, src, srcOffset);
        public int GetExchange(byte[] dst, int dstOffset) => GetChars(22, ExchangeLength, dst, dstOffset);
        public void SetExchange(byte[] src, int srcOffset) => SetChars(22, ExchangeLength, src, srcOffset);
    }

    /// <summary>Security definitions: RequestId (8) at 0; then the NoRelatedSym group.</summary>
    public sealed class SecurityList : SbeMessage
    {
        public const ushort BlockLength = 8;
        public const ushort TemplateId = 22;

        private readonly NoRelatedSymGroup _noRelatedSym = new NoRelatedSymGroup();

        public SecurityList() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }

        public NoRelatedSymGroup NoRelatedSym
        {
            get
            {
                _noRelatedSym.WrapForDecode(this, _buffer, _actingVersion);
                return _noRelatedSym;
            }
        }

        public NoRelatedSymGroup NoRelatedSymCount(int count)
        {
            _noRelatedSym.WrapForEncode(this, _buffer, count);
            return _noRelatedSym;
        }

        /// <summary>
        /// SecurityId 0, Code 8, Exchange 14, Name 26, Type 90, TickCost 91, TickSize 99,
        /// Expiration 107, FirstTrade 115, LastTrade 123, MinPriceIncrement 131,
        /// ContractMultiplier 139, MinTradePrice 147, MaxTradePrice 155, TradingSession 163,
        /// Currency 179; 182 bytes.
        /// </summary>
        public sealed class NoRelatedSymGroup : SbeGroup<NoRelatedSymGroup>
        {
            public const int CodeLength = 6;
            public const int ExchangeLength = 12;
            public const int NameLength = 64;
            public const int TradingSessionLength = 16;
            public const int CurrencyLength = 3;

            public NoRelatedSymGroup() : base(182) { }

            public long SecurityId { get => I64(0); set => I64(0, value); }
            public int GetCode(byte[] dst, int dstOffset) => GetChars(8, CodeLength, dst, dstOffset);
            public void SetCode(byte[] src, int srcOffset) => SetChars(8, CodeLength, src, srcOffset);
            public int GetExchange(byte[] dst, int dstOffset) => GetChars(14, ExchangeLength, dst, dstOffset);
            public void SetExchange(byte[] src, int srcOffset) => SetChars(14, ExchangeLength, src, srcOffset);
            public void SetName(byte[] src, int srcOffset) => SetChars(26, NameLength, src, srcOffset);
            public SecurityStatus Type { get => (SecurityStatus)U8(90); set => U8(90, (byte)value); }
            public double TickCost { get => F64(91); set => F64(91, value); }
            public double TickSize { get => F64(99); set => F64(99, value); }
            public ulong Expiration { get => U64(107); set => U64(107, value); }
            public long FirstTrade { get => I64(115); set => I64(115, value); }
            public long LastTrade { get => I64(123); set => I64(123, value); }
            public double MinPriceIncrement { get => F64(131); set => F64(131, value); }
            public double ContractMultiplier { get => F64(139); set => F64(139, value); }
            public double MinTradePrice { get => F64(147); set => F64(147, value); }
            public double MaxTradePrice { get => F64(155); set => F64(155, value); }
            public int GetTradingSession(byte[] dst, int dstOffset) => GetChars(163, TradingSessionLength, dst, dstOffset);
            public int GetCurrency(byte[] dst, int dstOffset) => GetChars(179, CurrencyLength, dst, dstOffset);
            public void SetCurrency(byte[] src, int srcOffset) => SetChars(179, CurrencyLength, src, srcOffset);
        }
    }

    /// <summary>RequestId (8) at 0, Text (180) at 8.</summary>
    public sealed class SecurityListReject : SbeMessage
    {
        public const ushort BlockLength = 188;
        public const ushort TemplateId = 25;
        public const int TextLength = 180;

        public SecurityListReject() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }
        public int GetText(byte[] dst, int dstOffset) => GetChars(8, TextLength, dst, dstOffset);
        public void SetText(byte[] src, int srcOffset) => SetChars(8, TextLength, src, srcOffset);
    }

    /// <summary>RequestId (8) at 0, SecurityId (8) at 8, IsSubscribe (1) at 16, SubscriptionType (1) at 17.</summary>
    public sealed class MarketDataRequest : SbeMessage
    {
        public const ushort BlockLength = 18;
        public const ushort TemplateId = 23;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;

        public MarketDataRequest() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }
        public long SecurityId { get => I64(8); set => I64(8, value); }
        public BooleanType IsSubscribe { get => (BooleanType)U8(16); set => U8(16, (byte)value); }
        public MDSubscriptionType SubscriptionType { get => (MDSubscriptionType)U8(17); set => U8(17, (byte)value); }
    }

    /// <summary>RequestId (8) at 0, Reason (1) at 8, Text (180) at 9.</summary>
    public sealed class MarketDataRequestReject : SbeMessage
    {
        public const ushort BlockLength = 189;
        public const ushort TemplateId = 24;
        public const int TextLength = 180;

        public MarketDataRequestReject() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }
        public MDReqRejReason Reason { get => (MDReqRejReason)U8(8); set => U8(8, (byte)value); }
        public int GetText(byte[] dst, int dstOffset) => GetChars(9, TextLength, dst, dstOffset);
        public void SetText(byte[] src, int srcOffset) => SetChars(9, TextLength, src, srcOffset);
    }

    /// <summary>
    /// Book levels for a symbol: TransactTime (8) at 0, SecurityId (8) at 8; then Entries of
    /// Price (8) at 0, Volume (4) at 8, UpdateAction (1) at 12, EntryType (1) at 13, Ecn (1) at 14.
    /// </summary>
    public abstract class MarketDataRefresh : SbeMessage
    {

        private readonly EntriesGroup _entries = new EntriesGroup();

        protected MarketDataRefresh() : base(16) { }

        public ulong TransactTime { get => U64(0); set => U64(0, value); }
        public long SecurityId { get => I64(8); set => I64(8, value); }

        public EntriesGroup Entries
        {
            get
            {
                _entries.WrapForDecode(this, _buffer, _actingVersion);
                return _entries;
            }
        }

        public EntriesGroup EntriesCount(int count)
        {
            _entries.WrapForEncode(this, _buffer, count);
            return _entries;
        }

        public sealed class EntriesGroup : SbeGroup<EntriesGroup>
        {
            public EntriesGroup() : base(15) { }

            public double Price { get => F64(0); set => F64(0, value); }
            public int Volume { get => I32(8); set => I32(8, value); }
            public MDUpdateAction UpdateAction { get => (MDUpdateAction)U8(12); set => U8(12, (byte)value); }
            public MDEntryType EntryType { get => (MDEntryType)U8(13); set => U8(13, (byte)value); }
            public byte Ecn { get => U8(14); set => U8(14, value); }
        }
    }

    /// <summary>The whole book of a symbol.</summary>
    public sealed class MarketDataSnapshotFullRefresh : MarketDataRefresh
    {
        public const ushort BlockLength = 16;
        public const ushort TemplateId = 30;
    }

    /// <summary>Changed book levels of a symbol.</summary>
    public sealed class MarketDataIncrementalRefresh : MarketDataRefresh
    {
        public const ushort BlockLength = 16;
        public const ushort TemplateId = 31;
    }

    /// <summary>
    /// One row: TransactTime (8) at 0, EntryType (1) at 8, SecurityId (8) at 9, Side (1) at 17,
    /// Price (8) at 18, Volume (4) at 26, Ecn (1) at 30, TradeId (8) at 31.
    /// </summary>
    public sealed class MarketDataIncrementalRefreshSingle : SbeMessage
    {
        public const ushort BlockLength = 39;
        public const ushort TemplateId = 32;

        public MarketDataIncrementalRefreshSingle() : base(BlockLength) { }

        public ulong TransactTime { get => U64(0); set => U64(0, value); }
        public MDEntryType EntryType { get => (MDEntryType)U8(8); set => U8(8, (byte)value); }
        public long SecurityId { get => I64(9); set => I64(9, value); }
        public AggressorSide Side { get => (AggressorSide)U8(17); set => U8(17, (byte)value); }
        public double Price { get => F64(18); set => F64(18, value); }
        public int Volume { get => I32(26); set => I32(26, value); }
        public byte Ecn { get => U8(30); set => U8(30, value); }
        public long TradeId { get => I64(31); set => I64(31, value); }
    }
}
