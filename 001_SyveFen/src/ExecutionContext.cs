/*
 * Reads primitive values, length-prefixed strings and characters from a ByteSource, decoding text
 * with a caller-supplied Encoding. Multi-byte numbers are built little-endian from a shared
 * scratch buffer that FillBuffer fills exactly. Text goes through one stateful Decoder, so the
 * bytes of a character split across reads carry over to the next call. When the source is exactly
 * of type ByteSource, ReadInt32 and InternalReadChars use its internal members instead of copying
 * through the scratch buffers. Close or Dispose closes the source and nulls every field, after
 * which the guarded read methods throw.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class ExecutionContext : IDisposable
{
    /// <summary>
    /// Set to null by Dispose; the public read methods test it to detect a closed reader.
    /// </summary>
    private ByteSource source;
    /// <summary>
    /// Scratch area for fixed-size numeric reads; its length is at least 16, so the 16 bytes of
    /// ReadDecimal always fit.
    /// </summary>
    private byte[] buffer;
    /// <summary>
    /// Stateful, so a partial multi-byte sequence left by one read is completed by the bytes of the
    /// next.
    /// </summary>
    private Decoder decoder;
    /// <summary>
    /// Lazily created 128-byte staging area for text bytes, shared by ReadString, InternalReadChars
    /// and InternalReadOneChar.
    /// </summary>
    private byte[] charBytes;
    private char[] singleChar;
    private char[] charBuffer;
    /// <summary>
    /// The most chars that 128 bytes can decode into, which sizes charBuffer for ReadString's
    /// chunks.
    /// </summary>
    private int maxCharsSize;
    /// <summary>
    /// True for UnicodeEncoding, where each char takes two bytes, so byte requests for a given
    /// number of chars are doubled.
    /// </summary>
    private bool twoBytesPerChar;
    /// <summary>
    /// True only when the source's runtime type is exactly ByteSource and not a subclass; this
    /// enables the internal-buffer fast paths.
    /// </summary>
    private bool isByteSource;



    public ExecutionContext(ByteSource input, Encoding encoding)
    {
        if (input == null)
        {
            throw new ArgumentNullException(ResourceStrings.LookupString(-1879449497));
        }
        if (encoding == null)
        {
            throw new ArgumentNullException(ResourceStrings.LookupString(-1879449493));
        }
        if (!input.CanRead())
        {
            throw new ArgumentException(ResourceStrings.LookupString(-1879449508));
        }
        source = input;
        decoder = encoding.GetDecoder();
        maxCharsSize = encoding.GetMaxCharCount(128);
        int num = encoding.GetMaxByteCount(1);
        // Raised to 16 so ReadDecimal fits even for encodings whose single-char maximum is
        // smaller.
        if (num < 16)
        {
            num = 16;
        }
        buffer = new byte[num];
        charBuffer = null;
        charBytes = null;
        twoBytesPerChar = encoding is UnicodeEncoding;
        isByteSource = source.GetType() == typeof(ByteSource);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Takes the source out of the field before closing it, so a second Dispose finds null and does
    /// not close it again; with disposing false, only the references are dropped.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            ByteSource h = source;
            source = null;
            h?.Close();
        }
        source = null;
        buffer = null;
        decoder = null;
        charBytes = null;
        singleChar = null;
        charBuffer = null;
    }

    public ByteSource BaseStream()
    {
        return source;
    }

    public void Close()
    {
        Dispose(true);
    }

    /// <summary>
    /// Returns the next char without consuming it by reading and then restoring the stream
    /// position; a non-seekable source gives -1 rather than an error, and so does end of data.
    /// </summary>
    public int Peek()
    {
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        if (!source.CanSeek())
        {
            return -1;
        }
        long position = source.GetPosition();
        int num = Read();
        source.SetPosition(position);
        return num;
    }

    public int Read()
    {
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        return InternalReadOneChar();
    }

    public bool ReadBoolean()
    {
        FillBuffer(1);
        return buffer[0] != 0;
    }

    public byte ReadByte()
    {
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        int num = source.ReadByte();
        if (num == -1)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449559));
        }
        return (byte)num;
    }

    public sbyte ReadSByte()
    {
        FillBuffer(1);
        return (sbyte)buffer[0];
    }

    public char ReadChar()
    {
        int num = Read();
        if (num == -1)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449559));
        }
        return (char)num;
    }

    public short ReadInt16()
    {
        FillBuffer(2);
        // Little-endian: the first byte is the low one, so 0x34 followed by 0x12 gives 0x1234.
        return (short)(buffer[0] | (buffer[1] << 8));
    }

    public ushort ReadUInt16()
    {
        FillBuffer(2);
        return (ushort)(buffer[0] | (buffer[1] << 8));
    }

    /// <summary>
    /// For an exact ByteSource the value comes from its InternalReadInt32; otherwise four bytes are
    /// combined low byte first, like the other integer reads.
    /// </summary>
    public int ReadInt32()
    {
        if (isByteSource)
        {
            ByteSource byteSource = source;
            return byteSource.InternalReadInt32();
        }
        FillBuffer(4);
        return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
    }

    public uint ReadUInt32()
    {
        FillBuffer(4);
        return (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
    }

    public long ReadInt64()
    {
        FillBuffer(8);
        // The low 32 bits come from the first four bytes and the high 32 bits from the next four.
        uint num = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
        uint num2 = (uint)(buffer[4] | (buffer[5] << 8) | (buffer[6] << 16) | (buffer[7] << 24));
        return (long)(((ulong)num2 << 32) | num);
    }

    public ulong ReadUInt64()
    {
        FillBuffer(8);
        uint num = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
        uint num2 = (uint)(buffer[4] | (buffer[5] << 8) | (buffer[6] << 16) | (buffer[7] << 24));
        return ((ulong)num2 << 32) | num;
    }

    public float ReadSingle()
    {
        FillBuffer(4);
        uint num = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
        // The explicit-layout union reinterprets the 32 bits as an IEEE single without any numeric
        // conversion.
        FloatUnion union = default(FloatUnion);
        union.RawBits = num;
        return union.SingleValue;
    }

    public double ReadDouble()
    {
        FillBuffer(8);
        uint num = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
        uint num2 = (uint)(buffer[4] | (buffer[5] << 8) | (buffer[6] << 16) | (buffer[7] << 24));
        ulong value = ((ulong)num2 << 32) | num;
        return BitConverter.Int64BitsToDouble((long)value);
    }

    /// <summary>
    /// Bit 31 of flags is the sign and bits 16 to 23 are the scale; lo 12345, mid and hi 0, and
    /// flags 0x00020000 give 123.45, and with bit 31 also set they give -123.45. The decimal
    /// constructor throws for a scale above 28.
    /// </summary>
    private static decimal CreateDecimal(int lo, int mid, int hi, int flags)
    {
        bool isNegative = ((flags & int.MinValue) != 0);
        byte scale = (byte)(flags >> 16);
        return new decimal(lo, mid, hi, isNegative, scale);
    }

    /// <summary>
    /// Reads four little-endian ints from bytes 0 to 15 in the order lo, mid, hi, flags, so the
    /// array needs at least 16 elements.
    /// </summary>
    internal static decimal DecimalFromBytes(byte[] bytes)
    {
        int lo = bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
        int mid = bytes[4] | (bytes[5] << 8) | (bytes[6] << 16) | (bytes[7] << 24);
        int hi = bytes[8] | (bytes[9] << 8) | (bytes[10] << 16) | (bytes[11] << 24);
        int flags = bytes[12] | (bytes[13] << 8) | (bytes[14] << 16) | (bytes[15] << 24);
        return CreateDecimal(lo, mid, hi, flags);
    }

    public decimal ReadDecimal()
    {
        FillBuffer(16);
        return DecimalFromBytes(buffer);
    }

    /// <summary>
    /// The 7-bit encoded prefix counts bytes, not chars; a negative count throws IOException, and
    /// zero returns an empty string without allocating the buffers.
    /// </summary>
    public string ReadString()
    {
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        int num = Read7BitEncodedInt();
        if (num < 0)
        {
            throw new IOException(string.Format(CultureInfo.CurrentCulture, ResourceStrings.LookupString(-1879449575), new object[0]), num);
        }
        if (num == 0)
        {
            return string.Empty;
        }
        if (charBytes == null)
        {
            charBytes = new byte[128];
        }
        if (charBuffer == null)
        {
            charBuffer = new char[maxCharsSize];
        }
        StringBuilder stringBuilder = null;
        int num2 = 0;
        do
        {
            // Reads at most 128 bytes per pass, matching charBytes and the decode capacity of
            // charBuffer.
            int num3 = (num - num2 > 128) ? 128 : (num - num2);
            int num4 = source.Read(charBytes, 0, num3);
            if (num4 == 0)
            {
                throw new Exception(ResourceStrings.LookupString(-1879449559));
            }
            int chars = decoder.GetChars(charBytes, 0, num4, charBuffer, 0);
            // When the first Read delivers the whole byte count, the string is built straight from
            // charBuffer and no StringBuilder is allocated.
            if (num2 == 0 && num4 == num)
            {
                return new string(charBuffer, 0, chars);
            }
            if (stringBuilder == null)
            {
                stringBuilder = new StringBuilder(num);
            }
            stringBuilder.Append(charBuffer, 0, chars);
            // Progress is counted in bytes, because the loop bound is the byte length from the
            // prefix.
            num2 += num4;
        }
        while (num2 < num);
        return stringBuilder.ToString();
    }

    public int Read(char[] chars, int index, int count)
    {
        if (chars == null)
        {
            throw new ArgumentNullException(ResourceStrings.LookupString(-1879448584), ResourceStrings.LookupString(-1879448595));
        }
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448637), ResourceStrings.LookupString(-1879448632));
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448687), ResourceStrings.LookupString(-1879448632));
        }
        if (chars.Length - index < count)
        {
            throw new ArgumentException(ResourceStrings.LookupString(-1879449402));
        }
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        return InternalReadChars(chars, index, count);
    }

    /// <summary>
    /// Returns how many chars were stored, which is fewer than count only when the source yields no
    /// more bytes. Each pass requests as many bytes as chars are still wanted, doubled for two-byte
    /// encodings and capped at 128; for example, 100 chars in UTF-16 first asks for 128 bytes.
    /// </summary>
    private int InternalReadChars(char[] chars, int index, int count)
    {
        int num = 0;
        int num2 = 0;
        int num3 = count;
        if (charBytes == null)
        {
            charBytes = new byte[128];
        }
        while (num3 > 0)
        {
            num2 = num3;
            if (twoBytesPerChar)
            {
                num2 <<= 1;
            }
            if (num2 > 128)
            {
                num2 = 128;
            }
            // An exact ByteSource is decoded in place from its internal buffer, at the position
            // noted before InternalEmulateRead, skipping the copy into charBytes.
            if (isByteSource)
            {
                ByteSource byteSource = source;
                int position = byteSource.InternalGetPosition();
                num2 = byteSource.InternalEmulateRead(num2);
                if (num2 == 0)
                {
                    return count - num3;
                }
                num = decoder.GetChars(byteSource.InternalGetBuffer(), position, num2, chars, index);
            }
            else
            {
                num2 = source.Read(charBytes, 0, num2);
                if (num2 == 0)
                {
                    return count - num3;
                }
                num = decoder.GetChars(charBytes, 0, num2, chars, index);
            }
            // The remaining count drops by decoded chars, not bytes, since bytes of an unfinished
            // multi-byte char may yield nothing until a later pass.
            num3 -= num;
            index += num;
        }
        return count;
    }

    /// <summary>
    /// Feeds the decoder one byte, or two for UnicodeEncoding, until it produces a char, so a
    /// three-byte UTF-8 char takes three passes. Returns -1 when no byte is left at the start of a
    /// pass.
    /// </summary>
    private int InternalReadOneChar()
    {
        int num = 0;
        int num2 = 0;
        long position = 0L;
        if (source.CanSeek())
        {
            position = source.GetPosition();
        }
        if (charBytes == null)
        {
            charBytes = new byte[128];
        }
        if (singleChar == null)
        {
            singleChar = new char[1];
        }
        while (num == 0)
        {
            num2 = (twoBytesPerChar ? 2 : 1);
            int num3 = source.ReadByte();
            charBytes[0] = (byte)num3;
            if (num3 == -1)
            {
                num2 = 0;
            }
            if (num2 == 2)
            {
                num3 = source.ReadByte();
                charBytes[1] = (byte)num3;
                if (num3 == -1)
                {
                    // A lone trailing byte of a two-byte pair is still handed to the decoder.
                    num2 = 1;
                }
            }
            if (num2 == 0)
            {
                return -1;
            }
            try
            {
                num = decoder.GetChars(charBytes, 0, num2, singleChar, 0);
            }
            catch
            {
                // If decoding throws, a seekable source is moved back to where this char began
                // before the exception propagates.
                if (source.CanSeek())
                {
                    source.Seek(position - source.GetPosition(), SeekOrigin.Current);
                }
                throw;
            }
        }
        return singleChar[0];
    }

    public char[] ReadChars(int count)
    {
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448698), ResourceStrings.LookupString(-1879448632));
        }
        char[] array = new char[count];
        int num = InternalReadChars(array, 0, count);
        if (num != count)
        {
            char[] array2 = new char[num];
            // BlockCopy counts bytes, so num chars take 2 * num bytes.
            Buffer.BlockCopy(array, 0, array2, 0, 2 * num);
            array = array2;
        }
        return array;
    }

    public int Read(byte[] bytes, int index, int count)
    {
        if (bytes == null)
        {
            throw new ArgumentNullException(ResourceStrings.LookupString(-1879448693), ResourceStrings.LookupString(-1879448595));
        }
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448720), ResourceStrings.LookupString(-1879448632));
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448731), ResourceStrings.LookupString(-1879448632));
        }
        if (bytes.Length - index < count)
        {
            throw new ArgumentException(ResourceStrings.LookupString(-1879449402));
        }
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        return source.Read(bytes, index, count);
    }

    public byte[] ReadBytes(int count)
    {
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(-1879448726), ResourceStrings.LookupString(-1879448632));
        }
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        byte[] array = new byte[count];
        int num = 0;
        do
        {
            // count is reduced after each Read, so each call asks only for the bytes still
            // missing, written at offset num.
            int num2 = source.Read(array, num, count);
            if (num2 == 0)
            {
                break;
            }
            num += num2;
            count -= num2;
        }
        while (count > 0);
        // A short source yields a trimmed array rather than an exception.
        if (num != array.Length)
        {
            byte[] array2 = new byte[num];
            Buffer.BlockCopy(array, 0, array2, 0, num);
            array = array2;
        }
        return array;
    }

    /// <summary>
    /// Fills buffer[0..cnt) or throws at end of data. A single byte goes through ReadByte, and
    /// larger counts loop because Read may return fewer bytes than asked for.
    /// </summary>
    private void FillBuffer(int cnt)
    {
        int num = 0;
        int num2 = 0;
        if (source == null)
        {
            throw new Exception(ResourceStrings.LookupString(-1879449541));
        }
        if (cnt == 1)
        {
            num2 = source.ReadByte();
            if (num2 == -1)
            {
                throw new Exception(ResourceStrings.LookupString(-1879449559));
            }
            buffer[0] = (byte)num2;
            return;
        }
        do
        {
            num2 = source.Read(buffer, num, cnt - num);
            if (num2 == 0)
            {
                throw new Exception(ResourceStrings.LookupString(-1879449559));
            }
            num += num2;
        }
        while (num < cnt);
    }

    /// <summary>
    /// Each byte adds its low 7 bits, least significant group first, and its high bit marks that
    /// another byte follows; 0x96 then 0x01 gives 22 + 1 * 128 = 150. If the fifth byte still has
    /// its high bit set, the next pass would need a shift of 35, so it throws FormatException
    /// instead.
    /// </summary>
    internal int Read7BitEncodedInt()
    {
        int num = 0;
        int num2 = 0;
        byte b;
        do
        {
            if (num2 == 35)
            {
                throw new FormatException(ResourceStrings.LookupString(-1879448737));
            }
            b = ReadByte();
            num |= (b & 0x7F) << num2;
            num2 += 7;
        }
        while ((b & 0x80u) != 0);
        return num;
    }

    /// <summary>
    /// Both fields share offset 0, so writing RawBits and reading SingleValue reinterprets the same
    /// four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct FloatUnion
    {
        [FieldOffset(0)]
        public float SingleValue;

        [FieldOffset(0)]
        public uint RawBits;
    }
}
