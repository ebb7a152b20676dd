/*
 * Encodes and decodes an account report in place over a DirectBuffer, without copying message
 * bytes. The root block holds a 4-byte account id at the message offset. A repeating group follows
 * it, and each 9-byte entry carries a one-byte value type and a little-endian double.
 * AccountReport and its nested EntriesGroup share one position, the parent's Limit, which
 * wrapping, the group header and each Next call move forward. A caller wraps the message, handles
 * AccountId, then gets the group through Entries (decode) or EntriesCount (encode) and calls Next
 * before using each entry's fields.
 */
using System;
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.Messages
{
    public sealed class AccountReport
    {
        /// <summary>
        /// Root block size in bytes: only the 4-byte AccountId at offset 0.
        /// </summary>
        public const ushort BlockLength = 4;
        public const ushort TemplateId = 28;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const string SemanticType = "";

        public const int AccountIdId = 1;
        /// <summary>
        /// Int32 minimum marks an absent account id, so the valid range starts one above it.
        /// </summary>
        public const int AccountIdNullValue = -2147483648;
        public const int AccountIdMinValue = -2147483647;
        public const int AccountIdMaxValue = 2147483647;

        public const long EntriesId = 2;

        /// <summary>
        /// Holds this instance so the nested group can read and advance the message's Limit.
        /// </summary>
        private readonly AccountReport _parentMessage;
        private DirectBuffer _buffer;
        private int _offset;
        private int _limit;
        /// <summary>
        /// Block length and version of the message being handled: the schema constants when
        /// encoding, and the values passed in when decoding.
        /// </summary>
        int _actingBlockLength;
        int _actingVersion;
        private readonly EntriesGroup _entries = new EntriesGroup();

        public AccountReport()
        {
            _parentMessage = this;
        }

        public int Offset { get { return _offset; } }

        /// <summary>
        /// Sets Limit just past the root block so the group header is written right after
        /// AccountId.
        /// </summary>
        public void WrapForEncode(DirectBuffer buffer, int offset)
        {
            _buffer = buffer;
            _offset = offset;
            _actingBlockLength = BlockLength;
            _actingVersion = SchemaVersion;

            Limit = offset + _actingBlockLength;
        }

        /// <summary>
        /// Uses the caller's block length rather than BlockLength, so Limit lands after the
        /// sender's whole root block even if it is longer than 4 bytes.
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
        /// Bytes used so far, from the message offset to the current Limit; after every entry has
        /// been visited, this is the full encoded length.
        /// </summary>
        public int Size
        {
            get
            {
                return _limit - _offset;
            }
        }

        /// <summary>
        /// Next free byte after everything encoded or decoded so far; the group header and each
        /// entry are placed here. The setter passes the value to the buffer's CheckLimit before
        /// storing it.
        /// </summary>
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
        /// Returns fixed metadata strings for AccountId; any attribute without a case gives an
        /// empty string.
        /// </summary>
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
                return _buffer.Int32GetLittleEndian(_offset);
            }
            set
            {
                _buffer.Int32PutLittleEndian(_offset, value);
            }
        }


        /// <summary>
        /// Each read re-wraps the group at the current Limit and moves Limit past its header, so
        /// read it once per decode, after the root block and before any entry.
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
        /// Writes the group header at the current Limit for count entries; then call Next count
        /// times and fill each entry in order.
        /// </summary>
        public EntriesGroup EntriesCount(int count)
        {
            _entries.WrapForEncode(_parentMessage, _buffer, count);
            return _entries;
        }

        public sealed class EntriesGroup
        {
            private readonly GroupSizeEncoding _dimensions = new GroupSizeEncoding();
            private AccountReport _parentMessage;
            private DirectBuffer _buffer;
            private int _blockLength;
            private int _actingVersion;
            private int _count;
            private int _index;
            private int _offset;

            /// <summary>
            /// Entry size: one byte for Type at offset 0 plus an 8-byte double for Value at offset
            /// 1.
            /// </summary>
            public const int SbeBlockLength = 9;
            public const int SbeHeaderSize = 3;

            public const int TypeId = 1;
            public const int ValueId = 2;
            public const double ValueNullValue = double.NaN;
            public const double ValueMinValue = 4.9E-324d;
            public const double ValueMaxValue = 1.7976931348623157E308d;

            public void WrapForDecode(AccountReport parentMessage, DirectBuffer buffer, int actingVersion)
            {
                _parentMessage = parentMessage;
                _buffer = buffer;
               
                // Takes block length and entry count from the header, so entries are stepped by
                // the sender's block length, not by SbeBlockLength.
                _dimensions.Wrap(buffer, parentMessage.Limit, actingVersion);
                _blockLength = _dimensions.BlockLength;
                _count = _dimensions.NumInGroup;
                _actingVersion = actingVersion;
                // -1 means no entry is selected yet; the first Next moves to index 0.
                _index = -1;
                _parentMessage.Limit = parentMessage.Limit + SbeHeaderSize;
            }

            public void WrapForEncode(AccountReport parentMessage, DirectBuffer buffer, int count)
            {
                _parentMessage = parentMessage;
                _buffer = buffer;
                _dimensions.Wrap(buffer, parentMessage.Limit, _actingVersion);
                _dimensions.BlockLength = SbeBlockLength;
                _dimensions.NumInGroup = (byte)count;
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
            /// one block. For example, a message at offset 0 has Limit 4, Entries moves it to 7,
            /// and the first Next puts the entry at 7 (Type at 7, Value at 8–15) and sets Limit to
            /// 16. Throws once all Count entries have been visited.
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

            public static string TypeMetaAttribute(MetaAttribute metaAttribute)
            {
                switch (metaAttribute)
                {
                    case MetaAttribute.Epoch: return "unix";
                    case MetaAttribute.TimeUnit: return "nanosecond";
                    case MetaAttribute.SemanticType: return "INT";
                }

                return string.Empty;
            }

            public AccountValueType Type
            {
                get
                {
                    // The stored byte is cast to AccountValueType as it stands, with no range
                    // check.
                    return (AccountValueType)(_buffer.Uint8Get(_offset));
                }
                set
                {
                    _buffer.Uint8Put(_offset, (byte)(value));
                }
            }


            public static string ValueMetaAttribute(MetaAttribute metaAttribute)
            {
                switch (metaAttribute)
                {
                    case MetaAttribute.Epoch: return "unix";
                    case MetaAttribute.TimeUnit: return "nanosecond";
                    case MetaAttribute.SemanticType: return "DECIMAL";
                }

                return string.Empty;
            }

            /// <summary>
            /// Little-endian double at byte 1 of the current entry; it is only meaningful after
            /// Next.
            /// </summary>
            public double Value
            {
                get
                {
                    return _buffer.DoubleGetLittleEndian(_offset +   1);
                }
                set
                {
                    _buffer.DoublePutLittleEndian(_offset + 1, value);
                }
            }
        }
    }
}
