/*
 * Reads little-endian-by-platform values from a byte array in order, keeping one cursor that each
 * read moves past the bytes it consumed; no bounds checks beyond those of BitConverter and the
 * array.
 */
using System;
using System.Text;

internal sealed class ByteReader
{
    private readonly byte[] _bytes;
    private int _index;

    public ByteReader(byte[] value)
    {
        _bytes = value;
        _index = 0;
    }

    public RecordType ReadType()
    {
        RecordType result = (RecordType)BitConverter.ToInt16(_bytes, _index);
        _index += 2;

        return result;
    }

    public short ReadInt16()
    {
        short value = BitConverter.ToInt16(_bytes, _index);
        _index += 2;

        return value; 
    }

    public double ReadDouble()
    {
        double value = BitConverter.ToDouble(_bytes, _index);
        _index += 8;

        return value;
    }

    public string ReadString()
    {
        // A single length byte comes first, so a string holds at most 255 bytes, e.g. prefix 3
        // reads the next 3 bytes and advances the cursor by 4.
        byte length = _bytes[_index];

        string value = Encoding.Default.GetString(_bytes, _index + 1, length);
        _index += length + 1;

        return value;
    }

    public void Skip(int bytes)
    {
        _index += bytes;
    }
}
