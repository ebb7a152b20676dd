namespace OBVENO.SbeConnector.Messages
{
    /// <summary>
    /// SecurityId (8) at 0, AccountId (4) at 8, ExtId (8) at 12, Side 20, OrdType 21, Price (8) 22,
    /// StopPx (8) 30, OrderQty (4) 38, Ecn 42, TimeInForce 43; then OCOGroup and Comment.
    /// </summary>
    public class NewOrder : SbeMessage
    {
        public const ushort BlockLength = 44;
        public const ushort TemplateId = 45;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;

        public NewOrder() : base(BlockLength) { }

        protected NewOrder(int blockLength) : base(blockLength) { }

        public long SecurityId { get => I64(0); set => I64(0, value); }
        public int AccountId { get => I32(8); set => I32(8, value); }
        public long ExtId { get => I64(12); set => I64(12, value); }
        public Side Side { get => (Side)U8(20); set => U8(20, (byte)value); }
        public OrdType OrdType { get => (OrdType)U8(21); set => U8(21, (byte)value); }
        public double Price { get => F64(22); set => F64(22, value); }
        public double StopPx { get => F64(30); set => F64(30, value); }
        public int OrderQty { get => I32(38); set => I32(38, value); }
        public byte Ecn { get => U8(42); set => U8(42, value); }
        public TimeInForce TimeInForce { get => (TimeInForce)U8(43); set => U8(43, (byte)value); }
        public int SetOCOGroup(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
        public int SetComment(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
    }

    /// <summary>The NewOrder block followed by OldExtId (8) at 44 and OldOrderId (8) at 52.</summary>
    public sealed class OrderCancelReplaceRequest : NewOrder
    {
        public new const ushort BlockLength = 60;
        public new const ushort TemplateId = 47;

        public OrderCancelReplaceRequest() : base(BlockLength) { }

        public long OldExtId { get => I64(44); set => I64(44, value); }
        public long OldOrderId { get => I64(52); set => I64(52, value); }
    }

    /// <summary>SecurityId (8) at 0, AccountId (4) at 8, ExtId (8) at 12, OrderId (8) at 20, OrdType 28.</summary>
    public sealed class OrderCancelRequest : SbeMessage
    {
        public const ushort BlockLength = 29;
        public const ushort TemplateId = 46;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;

        public OrderCancelRequest() : base(BlockLength) { }

        public long SecurityId { get => I64(0); set => I64(0, value); }
        public int AccountId { get => I32(8); set => I32(8, value); }
        public long ExtId { get => I64(12); set => I64(12, value); }
        public long OrderId { get => I64(20); set => I64(20, value); }
        public OrdType OrdType { get => (OrdType)U8(28); set => U8(28, (byte)value); }
    }

    /// <summary>
    /// AccountId (4) at 0, SecurityId (8) 4, Time (8) 12, ExtId (8) 20, OrderId (8) 28, Side 36,
    /// OrdType 37, Price (8) 38, StopPx (8) 46, OrderQty (4) 54, LeavesQty (4) 58, TimeInForce 62,
    /// State 63, Ecn 64 (65..66 unused); then OCOGroup and Comment.
    /// </summary>
    public sealed class OrderReport : SbeMessage
    {
        public const ushort BlockLength = 67;
        public const ushort TemplateId = 41;

        public OrderReport() : base(BlockLength) { }

        public int AccountId { get => I32(0); set => I32(0, value); }
        public long SecurityId { get => I64(4); set => I64(4, value); }
        public ulong Time { get => U64(12); set => U64(12, value); }
        public long ExtId { get => I64(20); set => I64(20, value); }
        public long OrderId { get => I64(28); set => I64(28, value); }
        public Side Side { get => (Side)U8(36); set => U8(36, (byte)value); }
        public OrdType OrdType { get => (OrdType)U8(37); set => U8(37, (byte)value); }
        public double Price { get => F64(38); set => F64(38, value); }
        public double StopPx { get => F64(46); set => F64(46, value); }
        public int OrderQty { get => I32(54); set => I32(54, value); }
        public int LeavesQty { get => I32(58); set => I32(58, value); }
        public TimeInForce TimeInForce { get => (TimeInForce)U8(62); set => U8(62, (byte)value); }
        public OrdState State { get => (OrdState)U8(63); set => U8(63, (byte)value); }
        public byte Ecn { get => U8(64); set => U8(64, value); }
        public int SetOCOGroup(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
        public int SetComment(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
    }

    /// <summary>
    /// ExtId (8) at 0, OrderId (8) 8, OrdType 16, LeavesQty (4) 17, State 21, TradePrice (8) 22,
    /// Balance (4) 30, FilledQuantity (4) 34.
    /// </summary>
    public sealed class OrderRefresh : SbeMessage
    {
        public const ushort BlockLength = 38;
        public const ushort TemplateId = 42;

        public OrderRefresh() : base(BlockLength) { }

        public long ExtId { get => I64(0); set => I64(0, value); }
        public long OrderId { get => I64(8); set => I64(8, value); }
        public OrdType OrdType { get => (OrdType)U8(16); set => U8(16, (byte)value); }
        public int LeavesQty { get => I32(17); set => I32(17, value); }
        public OrdState State { get => (OrdState)U8(21); set => U8(21, (byte)value); }
        public double TradePrice { get => F64(22); set => F64(22, value); }
        public int Balance { get => I32(30); set => I32(30, value); }
        public int FilledQuantity { get => I32(34); set => I32(34, value); }
    }

    /// <summary>ExtId (8) at 0; then Text.</summary>
    public sealed class OrderReject : SbeMessage
    {
        public const ushort BlockLength = 8;
        public const ushort TemplateId = 43;

        public OrderReject() : base(BlockLength) { }

        public long ExtId { get => I64(0); set => I64(0, value); }
        public int GetText(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
        public int SetText(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
    }

    /// <summary>
    /// Time (8) at 0, ExtId (8) 8, TradeId (8) 16, Side 24, Price (8) 25, Volume (4) 33,
    /// Commission (8) 37, Ecn 45; then Comment (1-byte length, then text).
    /// </summary>
    public sealed class TradeReport : SbeMessage
    {
        public const ushort BlockLength = 46;
        public const ushort TemplateId = 44;
        public const int CommentHeaderLength = 1;

        public TradeReport() : base(BlockLength) { }

        public ulong Time { get => U64(0); set => U64(0, value); }
        public long ExtId { get => I64(8); set => I64(8, value); }
        public long TradeId { get => I64(16); set => I64(16, value); }
        public Side Side { get => (Side)U8(24); set => U8(24, (byte)value); }
        public double Price { get => F64(25); set => F64(25, value); }
        public int Volume { get => I32(33); set => I32(33, value); }
        public double Commission { get => F64(37); set => F64(37, value); }
        public byte Ecn { get => U8(45); set => U8(45, value); }

        /// <summary>Length of the comment whose length byte is at Limit.</summary>
        public int CommentLength
        {
            get
            {
                _buffer.CheckLimit(Limit + CommentHeaderLength);
                return _buffer.Uint8Get(Limit);
            }
        }

        public int SetComment(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
    }
}
