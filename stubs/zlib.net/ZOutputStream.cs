// Stand-in for ComponentAce zlib.net's ZOutputStream: hands on to System.IO.Compression, adding the zlib header and Adler-32.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    /// <summary>With a level it deflates what is written into out; without one it inflates.</summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly bool _deflate;
        private readonly int _level;
        private readonly MemoryStream _buf = new MemoryStream();
        private bool _finished;

        public ZOutputStream(Stream out_Renamed) { _out = out_Renamed; }
        public ZOutputStream(Stream out_Renamed, int level) { _out = out_Renamed; _deflate = true; _level = level; }

        public override void Write(byte[] buffer, int offset, int count) { _buf.Write(buffer, offset, count); }

        public virtual void finish()
        {
            if (_finished) return;
            _finished = true;
            byte[] data = _buf.ToArray();
            if (_deflate)
            {
                int flevel = _level < 0 || _level == 6 ? 2 : _level <= 1 ? 0 : _level <= 5 ? 1 : 3;
                int cmf = 0x78, flg = flevel << 6;
                flg += 31 - (cmf * 256 + flg) % 31;
                _out.WriteByte((byte)cmf); _out.WriteByte((byte)flg);
                using (var ds = new DeflateStream(_out, _level == 0 ? CompressionLevel.NoCompression : _level <= 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal, true))
                    ds.Write(data, 0, data.Length);
                uint a = Adler32(data, 0, data.Length);
                _out.Write(new[] { (byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a }, 0, 4);
            }
            else
            {
                if (data.Length < 6 || (data[0] & 0x0F) != 8 || (data[0] * 256 + data[1]) % 31 != 0)
                    throw new ZStreamException("incorrect header check");
                var res = new MemoryStream();
                using (var ds = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                    ds.CopyTo(res);
                byte[] r = res.ToArray();
                int n = data.Length - 4;
                uint want = (uint)(data[n] << 24 | data[n + 1] << 16 | data[n + 2] << 8 | data[n + 3]);
                if (Adler32(r, 0, r.Length) != want)
                    throw new ZStreamException("incorrect data check");
                _out.Write(r, 0, r.Length);
            }
            _out.Flush();
        }

        public override void Close() { finish(); _out.Close(); base.Close(); }

        internal static uint Adler32(byte[] b, int off, int len)
        {
            uint s1 = 1, s2 = 0;
            for (int i = off; i < off + len; i++) { s1 = (s1 + b[i]) % 65521; s2 = (s2 + s1) % 65521; }
            return s2 << 16 | s1;
        }

        public override void Flush() { _out.Flush(); }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    public class ZStreamException : IOException
    {
        public ZStreamException(string message) : base(message) { }
    }
}
