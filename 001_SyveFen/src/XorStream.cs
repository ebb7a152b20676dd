/*
 * Wraps a stream and XORs each byte that is read or written with a mask built from the key and
 * that byte's stream position, so transforming the same bytes at the same offsets twice restores
 * them. Length, Position, Seek, SetLength, Flush and the capability flags pass straight to the
 * inner stream. Because the mask depends on position, data has to be read back from the same
 * offsets it was written at. Disposing the wrapper also disposes the inner stream.
 */
using System;
using System.IO;

internal sealed class XorStream : Stream
{
    private readonly int key;

    /// <summary>
    /// Owned by this wrapper and disposed along with it.
    /// </summary>
    private Stream innerStream;

    public XorStream(Stream stream, int key)
    {
        this.SetInnerStream(stream);
        this.key = key;
    }

    public Stream InnerStream()
    {
        return this.innerStream;
    }

    private void SetInnerStream(Stream stream)
    {
        this.innerStream = stream;
    }

    public override bool CanRead
    {
        get
        {
            return this.InnerStream().CanRead;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return this.InnerStream().CanSeek;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return this.InnerStream().CanWrite;
        }
    }

    public override void Flush()
    {
        this.InnerStream().Flush();
    }

    public override long Length
    {
        get
        {
            return this.InnerStream().Length;
        }
    }

    public override long Position
    {
        get
        {
            return this.InnerStream().Position;
        }

        set
        {
            this.InnerStream().Position = value;
        }
    }

    private byte Transform(byte value, long position)
    {
        // Only the low 8 bits of key|position survive the cast. For example, key 0x0F at position
        // 0x30 gives mask 0x3F, and position 0x130 gives the same mask; bits set in the key are
        // always set in the mask.
        byte mask = (byte)(this.key | position);
        return (byte)(value ^ mask);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // The caller's buffer is copied so that it is left untransformed.
        byte[] data = new byte[count];
        Buffer.BlockCopy(buffer, offset, data, 0, count);
        // The position is captured before writing, so byte i is masked with position+i; the inner
        // write then advances the position.
        long position = this.Position;
        for (int index = 0; index < count; index++)
        {
            data[index] = this.Transform(data[index], position + index);
        }

        this.InnerStream().Write(data, 0, count);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // The start position is taken before the inner read. Only the bytes actually read are
        // transformed, so a read of 0 at end of stream leaves the buffer untouched.
        long position = this.Position;
        byte[] data = new byte[count];
        int read = this.InnerStream().Read(data, 0, count);
        for (int index = 0; index < read; index++)
        {
            buffer[index + offset] = this.Transform(data[index], position + index);
        }

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return this.InnerStream().Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        this.InnerStream().SetLength(value);
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            // base.Dispose runs in finally even if disposing the inner stream throws.
            if (disposing && this.innerStream != null)
            {
                this.innerStream.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
}
