/*
 * Encodes and decodes an accounts report over a DirectBuffer. The root block holds an 8-byte
 * request id, followed by a repeating group of 55-byte entries, each with a 4-byte id, a 50-byte
 * account field and a one-byte currency. The message and its nested EntriesGroup share the
 * parent's Limit as the single read or write position, which the group header and each Next call
 * move forward. Callers wrap the message, handle RequestId, then use Entries or EntriesCount and
 * call Next before each entry's fields. Account can be read or written one byte at a time or as
 * one 50-byte copy.
 */
using System;
using System.Text;
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.Messages
{
    public sealed class AccountsReport
    {
        /// <summary>
        /// Root block is only the 8-byte RequestId at offset 0.
        /// </summary>
        public const ushort BlockLength = 8;
        public const ushort TemplateId = 27;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const string SemanticType = "";

        public const int RequestIdId = 1;
        public const ulong RequestIdNullValue = 18446744073709551615UL;
        public const ulong RequestIdMinValue = 0UL;
        public const ulong RequestIdMaxValue = 18446744073709551614UL;

        public const long EntriesId = 2;

        /// <summary>
        /// Holds this instance so the nested group can read and advance the message's Limit.
        /// </summary>
        private readonly AccountsReport _parentMessage;
        private DirectBuffer _buffer;
        private int _offset;
        private int _limit;
        int _actingBlockLength;
        int _actingVersion;
        private readonly EntriesGroup _entries = new EntriesGroup();

        public AccountsReport()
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
        /// Uses the caller's block length, so Limit lands after the sender's whole root block
        /// before the group header is read.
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
        /// Bytes used from the message offset to the current Limit; after iterating all entries,
        /// this is the full encoded length.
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


        /// <summary>
        /// Each read re-wraps the group at the current Limit and moves Limit past its 3-byte
        /// header, so read it once per decode, after the root block.
        /// </summary>
        public EntriesGroup Entries
        {
            get
            {
                _entries.WrapForDecode(_parentMessage, _buffer, _actingVersion);
                return _entries;
            }
        }

        /// <summary>
        /// Writes the group header at the current Limit; then call Next count times and fill each
        /// entry in turn.
        /// </summary>
        public EntriesGroup EntriesCount(int count)
        {
            _entries.WrapForEncode(_parentMessage, _buffer, count);
            return _entries;
        }

        public sealed class EntriesGroup
        {
            private readonly GroupSizeEncoding _dimensions = new GroupSizeEncoding();
            private AccountsReport _parentMessage;
            private DirectBuffer _buffer;
            private int _blockLength;
            private int _actingVersion;
            private int _count;
            private int _index;
            private int _offset;

            /// <summary>
            /// Id (4 bytes at 0) + Account (50 bytes at 4) + Currency (1 byte at 54) = 55.
            /// </summary>
            public const int SbeBlockLength = 55;
            public const int SbeHeaderSize = 3;

            public const int IdId = 1;
            public const int IdNullValue = -2147483648;
            public const int IdMinValue = -2147483647;
            public const int IdMaxValue = 2147483647;

            public const int AccountId = 2;
            /// <summary>
            /// 0 is the null byte for Account; the allowed character range is 32 to 126.
            /// </summary>
            public const byte AccountNullValue = 0;
            public const byte AccountMinValue = 32;
            public const byte AccountMaxValue = 126;
            public const int AccountLength = 50;
            /// <summary>
            /// Provide a character encoding type for the data
            /// </summary>
            public const string AccountCharacterEncoding = "UTF-8";            
            
            /// <summary>
            /// Reads one account byte; index must be 0 to 49, so index 49 reads entry byte 53, the
            /// last one before Currency.
            /// </summary>
            public byte GetAccount(int index)
            {
                if (index < 0 || index >= AccountLength)
                {
                    throw new IndexOutOfRangeException("Index out of range: " + index);
                }

                return _buffer.CharGet(_offset + 4 + (index * 1));
            }

            public void SetAccount(int index, byte value)
            {
                if (index < 0 || index >= AccountLength)
                {
                    throw new IndexOutOfRangeException("Index out of range: " + index);
                }

                _buffer.CharPut(_offset + 4 + (index * 1), (byte)value);
            }

            /// <summary>
            /// Copies all 50 account bytes into dst and returns 50. dst needs 50 bytes of room from
            /// dstOffset, so a 60-byte dst accepts offsets 0 to 10.
            /// </summary>
            public int GetAccount(byte[] dst, int dstOffset)
            {
                if (dstOffset < 0 || dstOffset > (dst.Length - AccountLength))
                {
                    throw new IndexOutOfRangeException("dstOffset out of range for copy: " + dstOffset);
                }

                _buffer.GetBytes(_offset + 4, dst, dstOffset, AccountLength);
                return AccountLength;
            }

            /// <summary>
            /// Writes exactly 50 bytes taken from src, so a shorter name has to sit inside a
            /// 50-byte span starting at srcOffset.
            /// </summary>
            public void SetAccount(byte[] src, int srcOffset)
            {
                if (srcOffset < 0 || srcOffset > (src.Length - AccountLength))
                {
                    throw new IndexOutOfRangeException("Copy will go out of range: " + srcOffset);
                }

                _buffer.SetBytes(_offset + 4, src, srcOffset, AccountLength);
            }

            /// <summary>
            /// Fixed metadata strings for Currency; attributes without a case return an empty
            /// string.
            /// </summary>
            public static string CurrencyMetaAttribute(MetaAttribute metaAttribute)
            {
                switch (metaAttribute)
                {
                    case MetaAttribute.Epoch: return "unix";
                    case MetaAttribute.TimeUnit: return "nanosecond";
                    case MetaAttribute.SemanticType: return "INT";
                }

                return string.Empty;
            }

            public const int CurrencyId = 3;

            public void WrapForDecode(AccountsReport parentMessage, DirectBuffer buffer, int actingVersion)
            {
                _parentMessage = parentMessage;
                _buffer = buffer;
               
                // Takes block length and count from the header, so entries are stepped by the
                // sender's block length rather than SbeBlockLength.
                _dimensions.Wrap(buffer, parentMessage.Limit, actingVersion);
                _blockLength = _dimensions.BlockLength;
                _count = _dimensions.NumInGroup;
                _actingVersion = actingVersion;
                _index = -1;
                _parentMessage.Limit = parentMessage.Limit + SbeHeaderSize;
            }

            public void WrapForEncode(AccountsReport parentMessage, DirectBuffer buffer, int count)
            {
                // The check runs before any field is set, so a rejected call leaves the group and
                // Limit unchanged.
                if (count > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("count", count, "Entries count must fit in one byte.");
                }

                _parentMessage = parentMessage;
                _buffer = buffer;
                _dimensions.Wrap(buffer, parentMessage.Limit, _actingVersion);
                _dimensions.BlockLength = (SbeBlockLength);
                // NumInGroup is one byte, so counts above 255 are rejected before the header is
                // written.
                _dimensions.NumInGroup = (byte)count;
                // -1 means no entry is selected yet; the first Next moves to index 0.
                _index = -1;
                _count = count;
                _blockLength = SbeBlockLength;
                parentMessage.Limit = parentMessage.Limit + SbeHeaderSize;
            }

            public int ActingBlockLength
            {
                get
                {
                    return _blockLength;
                }
            }

            public int Count
            {
                get
                {
                    return _count;
                }
            }
            public bool HasNext
            {
                get
                {
                    return _index + 1 < _count;
                }
            }

            /// <summary>
            /// Moves to the next entry: its offset becomes the current Limit, and Limit grows by
            /// one block. For example, a message at offset 0 has Limit 8, and Entries moves it to
            /// 11. The first Next puts the entry at 11 (Id at 11–14, Account at 15–64, Currency at
            /// 65) and sets Limit to 66. Throws after Count entries.
            /// </summary>
            public EntriesGroup Next()
            {
                if (_index + 1 >= _count)
                {
                    throw new InvalidOperationException();
                }
               
                _offset = _parentMessage.Limit;
                _parentMessage.Limit = _offset + _blockLength;
                ++_index;
                
                return this;
            }

            public static string IdMetaAttribute(MetaAttribute metaAttribute)
            {
                switch (metaAttribute)
                {
                    case MetaAttribute.Epoch: return "unix";
                    case MetaAttribute.TimeUnit: return "nanosecond";
                    case MetaAttribute.SemanticType: return "INT";
                }

                return string.Empty;
            }

            /// <summary>
            /// Little-endian int at the start of the current entry; it is only meaningful after
            /// Next.
            /// </summary>
            public int Id
            {
                get
                {
                    return _buffer.Int32GetLittleEndian(_offset );
                }
                set
                {
                    _buffer.Int32PutLittleEndian(_offset , value);
                }
            }

            public static string AccountMetaAttribute(MetaAttribute metaAttribute)
            {
                switch (metaAttribute)
                {
                    case MetaAttribute.Epoch: return "unix";
                    case MetaAttribute.TimeUnit: return "nanosecond";
                    case MetaAttribute.SemanticType: return "BYTES";
                }

                return string.Empty;
            }

            /// <summary>
            /// Single byte at entry offset 54, right after the 50-byte account, cast to
            /// CurrencyType without a range check.
            /// </summary>
            public CurrencyType Currency
            {
                get
                {
                    return (CurrencyType)(_buffer.Uint8Get(_offset + 54));
                }
                set
                {
                    _buffer.Uint8Put(_offset + 54, (byte)(value));
                }
            }
        }
    }
}
