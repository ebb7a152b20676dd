using System;
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.Messages
{
    /// <summary>
    /// Field access shared by the message and group codecs below; positions are relative to the
    /// wrapped offset, little-endian as in the codecs beside.
    /// </summary>
    public abstract class SbeFields
    {
        protected DirectBuffer _buffer;
        protected int _offset;

        protected byte U8(int p) => _buffer.Uint8Get(_offset + p);
        protected void U8(int p, byte v) => _buffer.Uint8Put(_offset + p, v);
        protected ushort U16(int p) => _buffer.Uint16GetLittleEndian(_offset + p);
        protected void U16(int p, ushort v) => _buffer.Uint16PutLittleEndian(_offset + p, v);
        protected int I32(int p) => _buffer.Int32GetLittleEndian(_offset + p);
        protected void I32(int p, int v) => _buffer.Int32PutLittleEndian(_offset + p, v);
        protected long I64(int p) => _buffer.Int64GetLittleEndian(_offset + p);
        protected void I64(int p, long v) => _buffer.Int64PutLittleEndian(_offset + p, v);
        protected ulong U64(int p) => _buffer.Uint64GetLittleEndian(_offset + p);
        protected void U64(int p, ulong v) => _buffer.Uint64PutLittleEndian(_offset + p, v);
        protected double F64(int p) => _buffer.DoubleGetLittleEndian(_offset + p);
        protected void F64(int p, double v) => _buffer.DoublePutLittleEndian(_offset + p, v);

        /// <summary>Copies a whole fixed-length char field into dst; returns its length.</summary>
        protected int GetChars(int p, int length, byte[] dst, int dstOffset)
        {
            if (dstOffset < 0 || dstOffset > dst.Length - length)
                throw new IndexOutOfRangeException("dstOffset out of range for copy: " + dstOffset);
            return _buffer.GetBytes(_offset + p, dst, dstOffset, length);
        }

        protected void SetChars(int p, int length, byte[] src, int srcOffset)
        {
            if (srcOffset < 0 || srcOffset > src.Length - length)
                throw new IndexOutOfRangeException("Copy will go out of range: " + srcOffset);
            _buffer.SetBytes(_offset + p, src, srcOffset, length);
        }
    }

    /// <summary>
    /// Root of a message: the block at the offset, then groups and variable data placed at Limit.
    /// </summary>
    public abstract class SbeMessage : SbeFields
    {
        private readonly int _blockLength;
        private int _limit;
        protected int _actingVersion;

        protected SbeMessage(int blockLength)
        {
            _blockLength = blockLength;
        }

        public void WrapForEncode(DirectBuffer buffer, int offset) => WrapForDecode(buffer, offset, _blockLength, 3);

        public void WrapForDecode(DirectBuffer buffer, int offset, int actingBlockLength, int actingVersion)
        {
            _buffer = buffer;
            _offset = offset;
            _actingVersion = actingVersion;
            Limit = offset + actingBlockLength;
        }

        public int Size => _limit - _offset;

        public int Limit
        {
            get => _limit;
            set
            {
                _buffer.CheckLimit(value);
                _limit = value;
            }
        }

        /// <summary>Reads variable data (1-byte length, then bytes) at Limit and moves past it.</summary>
        protected int GetVarData(byte[] dst, int dstOffset, int length)
        {
            var limit = Limit;
            _buffer.CheckLimit(limit + 1);
            int dataLength = _buffer.Uint8Get(limit);
            var copied = Math.Min(length, dataLength);
            Limit = limit + 1 + dataLength;
            _buffer.GetBytes(limit + 1, dst, dstOffset, copied);
            return copied;
        }

        protected int SetVarData(byte[] src, int srcOffset, int length)
        {
            var limit = Limit;
            Limit = limit + 1 + length;
            _buffer.Uint8Put(limit, (byte)length);
            _buffer.SetBytes(limit + 1, src, srcOffset, length);
            return length;
        }
    }

    /// <summary>
    /// A repeating group: a GroupSizeEncoding at the parent's Limit, then Count entries of the block
    /// length, each placed by Next, as in AccountReport.EntriesGroup.
    /// </summary>
    public abstract class SbeGroup<TSelf> : SbeFields where TSelf : SbeGroup<TSelf>
    {
        private readonly GroupSizeEncoding _dimensions = new GroupSizeEncoding();
        private readonly int _sbeBlockLength;
        private SbeMessage _parentMessage;
        private int _blockLength;
        private int _count;
        private int _index;

        protected SbeGroup(int sbeBlockLength)
        {
            _sbeBlockLength = sbeBlockLength;
        }

        public void WrapForDecode(SbeMessage parentMessage, DirectBuffer buffer, int actingVersion)
        {
            _parentMessage = parentMessage;
            _buffer = buffer;
            _dimensions.Wrap(buffer, parentMessage.Limit, actingVersion);
            _blockLength = _dimensions.BlockLength;
            _count = _dimensions.NumInGroup;
            _index = -1;
            parentMessage.Limit = parentMessage.Limit + GroupSizeEncoding.Size;
        }

        public void WrapForEncode(SbeMessage parentMessage, DirectBuffer buffer, int count)
        {
            _parentMessage = parentMessage;
            _buffer = buffer;
            _dimensions.Wrap(buffer, parentMessage.Limit, 3);
            _dimensions.BlockLength = (ushort)_sbeBlockLength;
            _dimensions.NumInGroup = (byte)count;
            _blockLength = _sbeBlockLength;
            _count = count;
            _index = -1;
            parentMessage.Limit = parentMessage.Limit + GroupSizeEncoding.Size;
        }

        public int Count => _count;

        public bool HasNext => _index + 1 < _count;

        public TSelf Next()
        {
            if (_index + 1 >= _count)
                throw new InvalidOperationException();
            _offset = _parentMessage.Limit;
            _parentMessage.Limit = _offset + _blockLength;
            ++_index;
            return (TSelf)this;
        }
    }

    /// <summary>Group dimensions: BlockLength (2 bytes) and NumInGroup (1 byte).</summary>
    public sealed class GroupSizeEncoding : SbeFields
    {
        public const int Size = 3;

        public void Wrap(DirectBuffer buffer, int offset, int actingVersion)
        {
            _buffer = buffer;
            _offset = offset;
        }

        public ushort BlockLength { get => U16(0); set => U16(0, value); }
        public byte NumInGroup { get => U8(2); set => U8(2, value); }
    }

    /// <summary>
    /// The 10-byte header before every message: BlockLength, TemplateId, SchemaId, Version and
    /// TotalLength (the body's size), two bytes each.
    /// </summary>
    public sealed class MessageHeader : SbeFields
    {
        public const int Length = 10;

        public void Wrap(DirectBuffer buffer, int offset, int actingVersion)
        {
            _buffer = buffer;
            _offset = offset;
        }

        public ushort BlockLength { get => U16(0); set => U16(0, value); }
        public ushort TemplateId { get => U16(2); set => U16(2, value); }
        public ushort SchemaId { get => U16(4); set => U16(4, value); }
        public ushort Version { get => U16(6); set => U16(6, value); }
        public ushort TotalLength { get => U16(8); set => U16(8, value); }
    }

    /// <summary>Decimal as an 8-byte mantissa and a 1-byte exponent (see SbeHelper.GetValue).</summary>
    public sealed class Decimal64 : SbeFields
    {
        public long Mantissa { get => I64(0); set => I64(0, value); }
        public sbyte Exponent { get => _buffer.Int8Get(_offset + 8); set => _buffer.Int8Put(_offset + 8, value); }
    }
}
