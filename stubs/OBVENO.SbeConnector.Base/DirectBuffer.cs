// Stand-in for the SBE runtime's DirectBuffer (not served): a little-endian view over a byte array.
using System;

namespace OBVENO.SbeConnector.Base
{
    public sealed class DirectBuffer
    {
        private readonly byte[] _buffer;

        public DirectBuffer(int capacity) : this(new byte[capacity]) { }

        public DirectBuffer(byte[] buffer)
        {
            _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        public byte[] Buffer => _buffer;

        public void CheckLimit(int limit)
        {
            if (limit > _buffer.Length)
                throw new IndexOutOfRangeException($"limit={limit} is beyond capacity={_buffer.Length}");
        }

        public byte CharGet(int index) => _buffer[index];
        public void CharPut(int index, byte value) => _buffer[index] = value;
        public sbyte Int8Get(int index) => (sbyte)_buffer[index];
        public void Int8Put(int index, sbyte value) => _buffer[index] = (byte)value;
        public byte Uint8Get(int index) => _buffer[index];
        public void Uint8Put(int index, byte value) => _buffer[index] = value;

        public ushort Uint16GetLittleEndian(int index) => (ushort)(_buffer[index] | _buffer[index + 1] << 8);
        public void Uint16PutLittleEndian(int index, ushort value) => Put(index, value, 2);
        public int Int32GetLittleEndian(int index) => (int)Get(index, 4);
        public void Int32PutLittleEndian(int index, int value) => Put(index, (uint)value, 4);
        public uint Uint32GetLittleEndian(int index) => (uint)Get(index, 4);
        public long Int64GetLittleEndian(int index) => (long)Get(index, 8);
        public void Int64PutLittleEndian(int index, long value) => Put(index, (ulong)value, 8);
        public ulong Uint64GetLittleEndian(int index) => Get(index, 8);
        public void Uint64PutLittleEndian(int index, ulong value) => Put(index, value, 8);
        public double DoubleGetLittleEndian(int index) => BitConverter.Int64BitsToDouble((long)Get(index, 8));
        public void DoublePutLittleEndian(int index, double value) => Put(index, (ulong)BitConverter.DoubleToInt64Bits(value), 8);

        /// <summary>Copies length bytes from index into dst; returns the count copied.</summary>
        public int GetBytes(int index, byte[] dst, int offset, int length)
        {
            Array.Copy(_buffer, index, dst, offset, length);
            return length;
        }

        /// <summary>Copies length bytes of src into the buffer at index; returns the count copied.</summary>
        public int SetBytes(int index, byte[] src, int offset, int length)
        {
            Array.Copy(src, offset, _buffer, index, length);
            return length;
        }

        /// <summary>UTF-8 text of length bytes at index.</summary>
        public string GetString(int index, int length) => System.Text.Encoding.UTF8.GetString(_buffer, index, length);

        private ulong Get(int index, int size)
        {
            ulong v = 0;
            for (var i = size - 1; i >= 0; i--)
                v = v << 8 | _buffer[index + i];
            return v;
        }

        private void Put(int index, ulong value, int size)
        {
            for (var i = 0; i < size; i++, value >>= 8)
                _buffer[index + i] = (byte)value;
        }
    }
}
