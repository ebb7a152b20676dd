/*
 * Encodes and decodes a heartbeat, whose 8-byte block holds only a little-endian request id at the
 * message offset. The id is read and written in place in a DirectBuffer once WrapForEncode or
 * WrapForDecode has set the offset and Limit.
 */
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.Messages
{
    public sealed class Heartbeat
    {
        /// <summary>
        /// Exactly the 8-byte RequestId.
        /// </summary>
        public const ushort BlockLength = 8;
        public const ushort TemplateId = 10;
        public const ushort SchemaId = 1;
        public const ushort SchemaVersion = 3;
        public const string SemanticType = "0";

        public const int RequestIdId = 1;
        /// <summary>
        /// UInt64 maximum marks an absent request id, so the largest valid id is one below it.
        /// </summary>
        public const ulong RequestIdNullValue = 18446744073709551615UL;
        public const ulong RequestIdMinValue = 0UL;
        public const ulong RequestIdMaxValue = 18446744073709551614UL;


        private readonly Heartbeat _parentMessage;
        private DirectBuffer _buffer;
        private int _offset;
        private int _limit;
        int _actingBlockLength;
        int _actingVersion;

        public Heartbeat()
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
        /// Limit uses the passed block length, so a longer block from the sender is passed over in
        /// full.
        /// </summary>
        public void WrapForDecode(DirectBuffer buffer, int offset, int actingBlockLength, int actingVersion)
        {
            _buffer = buffer;
            _offset = offset;
            _actingBlockLength = actingBlockLength;
            _actingVersion = actingVersion;

            Limit = offset + _actingBlockLength;
        }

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
        /// Unlike the request ids of the other messages here, which report INT, this one reports
        /// semantic type BYTES; unmatched attributes return an empty string.
        /// </summary>
        public static string RequestIdMetaAttribute(MetaAttribute metaAttribute)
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
        /// Reads and writes the 8 bytes at the message offset in little-endian order.
        /// </summary>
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

    }
}
