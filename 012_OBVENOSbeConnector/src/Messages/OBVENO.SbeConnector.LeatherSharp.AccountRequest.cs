/*
 * Encodes and decodes an accounts request as a fixed 13-byte block over a DirectBuffer, with no
 * repeating group. After WrapForEncode or WrapForDecode, each property reads or writes its own
 * little-endian field at a fixed distance from the message offset. Fields may therefore be
 * accessed in any order.
 */
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.Messages
{
    public sealed class AccountsRequest
    {
        /// <summary>
        /// 8 bytes of RequestId at offset 0, 4 bytes of AccountId at 8, and 1 byte of IsSubscribe
        /// at 12.
        /// </summary>
        public const ushort BlockLength = 13;
        public const ushort TemplateId = 26;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const string SemanticType = "";

        public const int RequestIdId = 1;
        /// <summary>
        /// UInt64 maximum marks an absent request id, so the largest valid id is one below it.
        /// </summary>
        public const ulong RequestIdNullValue = 18446744073709551615UL;
        public const ulong RequestIdMinValue = 0UL;
        public const ulong RequestIdMaxValue = 18446744073709551614UL;

        public const int AccountIdId = 2;
        public const int AccountIdNullValue = -2147483648;
        public const int AccountIdMinValue = -2147483647;
        public const int AccountIdMaxValue = 2147483647;

        public const int IsSubscribeId = 3;
        
        private readonly AccountsRequest _parentMessage;
        private DirectBuffer _buffer;
        private int _offset;
        private int _limit;
        int _actingBlockLength;
        int _actingVersion;

        public AccountsRequest()
        {
            _parentMessage = this;
        }

        public int Offset { get { return _offset; } }

        public void WrapForEncode(DirectBuffer buffer, int offset)
        {
            _buffer = buffer;
            _offset = offset;
            _actingBlockLength = BlockLength;
            _actingVersion = SchemaVersion;

            Limit = offset + _actingBlockLength;
        }

        /// <summary>
        /// Limit becomes the offset plus the sender's block length, so any extra trailing bytes
        /// from a longer block are passed over by whatever is read next.
        /// </summary>
        public void WrapForDecode(DirectBuffer buffer, int offset, int actingBlockLength, int actingVersion)
        {
            _buffer = buffer;
            _offset = offset;
            _actingBlockLength = actingBlockLength;
            _actingVersion = actingVersion;

            Limit = offset + _actingBlockLength;
        }

        /// <summary>
        /// With no group to move Limit, Size equals the acting block length unless Limit is set
        /// directly.
        /// </summary>
        public int Size
        {
            get
            {
                return _limit - _offset;
            }
        }

        public int Limit
        {
            get
            {
                return _limit;
            }

            set
            {
                _buffer.CheckLimit(value);
                _limit = value;
            }
        }

        /// <summary>
        /// Fixed metadata strings; attributes without a case return an empty string.
        /// </summary>
        public static string RequestIdMetaAttribute(MetaAttribute metaAttribute)
        {
            switch (metaAttribute)
            {
                case MetaAttribute.Epoch: return "unix";
                case MetaAttribute.TimeUnit: return "nanosecond";
                case MetaAttribute.SemanticType: return "INT";
            }

            return string.Empty;
        }

        public ulong RequestId
        {
            get
            {
                return _buffer.Uint64GetLittleEndian(_offset);
            }
            set
            {
                _buffer.Uint64PutLittleEndian(_offset, value);
            }
        }


        public static string AccountIdMetaAttribute(MetaAttribute metaAttribute)
        {
            switch (metaAttribute)
            {
                case MetaAttribute.Epoch: return "unix";
                case MetaAttribute.TimeUnit: return "nanosecond";
                case MetaAttribute.SemanticType: return "INT";
            }

            return string.Empty;
        }

        public int AccountId
        {
            get
            {
                // AccountId starts at byte 8, right after the 8-byte RequestId.
                return _buffer.Int32GetLittleEndian(_offset + 8);
            }
            set
            {
                _buffer.Int32PutLittleEndian(_offset + 8, value);
            }
        }


        public static string IsSubscribeMetaAttribute(MetaAttribute metaAttribute)
        {
            switch (metaAttribute)
            {
                case MetaAttribute.Epoch: return "unix";
                case MetaAttribute.TimeUnit: return "nanosecond";
                case MetaAttribute.SemanticType: return "BOOLEAN";
            }

            return string.Empty;
        }

        /// <summary>
        /// One byte at offset 12, cast to BooleanType as stored; any byte value passes through.
        /// </summary>
        public BooleanType IsSubscribe
        {
            get
            {
                return (BooleanType)(_buffer.Uint8Get(_offset + 12));
            }
            set
            {
                _buffer.Uint8Put(_offset + 12, (byte)(value));
            }
        }
        
    }
}
