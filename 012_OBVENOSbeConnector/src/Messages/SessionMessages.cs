namespace OBVENO.SbeConnector.Messages
{
    /// <summary>HeartBtInt (1) at 0, Login (180) at 1, Password (180) at 181.</summary>
    public sealed class Logon : SbeMessage
    {
        public const ushort BlockLength = 361;
        public const ushort TemplateId = 1;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const int LoginLength = 180;
        public const int PasswordLength = 180;

        public Logon() : base(BlockLength) { }

        public byte HeartBtInt { get => U8(0); set => U8(0, value); }
        public int GetLogin(byte[] dst, int dstOffset) => GetChars(1, LoginLength, dst, dstOffset);
        public void SetLogin(byte[] src, int srcOffset) => SetChars(1, LoginLength, src, srcOffset);
        public int GetPassword(byte[] dst, int dstOffset) => GetChars(181, PasswordLength, dst, dstOffset);
        public void SetPassword(byte[] src, int srcOffset) => SetChars(181, PasswordLength, src, srcOffset);
    }

    /// <summary>Text (180) at 0: the reason, empty for a plain logout.</summary>
    public sealed class Logout : SbeMessage
    {
        public const ushort BlockLength = 180;
        public const ushort TemplateId = 2;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const int TextLength = 180;

        public Logout() : base(BlockLength) { }

        public int GetText(byte[] dst, int dstOffset) => GetChars(0, TextLength, dst, dstOffset);
        public void SetText(byte[] src, int srcOffset) => SetChars(0, TextLength, src, srcOffset);
    }

    /// <summary>News: Id (8) at 0, Type (1) at 8, Time (8) at 9; then Source, Title, Text.</summary>
    public sealed class Message : SbeMessage
    {
        public const ushort BlockLength = 17;
        public const ushort TemplateId = 11;

        public Message() : base(BlockLength) { }

        public ulong Id { get => U64(0); set => U64(0, value); }
        public byte Type { get => U8(8); set => U8(8, value); }
        public ulong Time { get => U64(9); set => U64(9, value); }
        public int GetSource(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
        public int SetSource(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
        public int GetTitle(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
        public int SetTitle(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
        public int GetText(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
        public int SetText(byte[] src, int srcOffset, int length) => SetVarData(src, srcOffset, length);
    }

    /// <summary>RequestId (8) at 0.</summary>
    public sealed class OrdersRequest : SbeMessage
    {
        public const ushort BlockLength = 8;
        public const ushort TemplateId = 40;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;

        public OrdersRequest() : base(BlockLength) { }

        public ulong RequestId { get => U64(0); set => U64(0, value); }
    }

    /// <summary>Open position update: AccountId (4) at 0, SecurityId (8) at 4; then Entries.</summary>
    public sealed class PositionReport : SbeMessage
    {
        public const ushort BlockLength = 12;
        public const ushort TemplateId = 29;

        private readonly EntriesGroup _entries = new EntriesGroup();

        public PositionReport() : base(BlockLength) { }

        public int AccountId { get => I32(0); set => I32(0, value); }
        public long SecurityId { get => I64(4); set => I64(4, value); }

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

        /// <summary>Type (1) at 0, Value (8) at 1.</summary>
        public sealed class EntriesGroup : SbeGroup<EntriesGroup>
        {
            public EntriesGroup() : base(9) { }

            public PositionValueType Type { get => (PositionValueType)U8(0); set => U8(0, (byte)value); }
            public double Value { get => F64(1); set => F64(1, value); }
        }
    }
}
