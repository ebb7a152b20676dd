/*
 * Resolves integer ids to strings held encrypted in an embedded resource and caches each result.
 * DecodeText checks the StringTable under a lock and otherwise calls Decode. On first use, Decode
 * opens the resource through BinaryStreamReader and derives a key from the seed left by the static
 * constructor and from other inputs. For each id it then seeks to an entry, decrypts it,
 * optionally runs Decompress and builds the text. Static fields share the reader, the key material
 * and a _state value whose comparisons with fixed values steer several later branches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class TextResolver
{
    private static BinaryStreamReader _reader;
    private static CallerKind _callerKind;
    private static byte[] _publicKeyToken;
    private static StringTable _cache;
    private static int _seed;
    private static int _state;
    private static byte[] _sharedKey;
    private static short _sharedKeyLength;
    private static int _key;

    /// <summary>
    /// Takes the first frame above this constructor and sorts its declaring type into one of four
    /// CallerKind flags: RuntimeMethodHandle, no type, another assembly or this assembly. Each
    /// branch folds a different value into mix, which is added to _seed for Decode's key
    /// derivation.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static TextResolver()
    {
        int mixA = 156795065;
        int mixB = mixA + -72819826;
        _cache = new StringTable(240770790 - mixA - mixB);
        int depth = 1;
        var trace = new StackTrace(depth, false);
        depth--;
        StackFrame frame = trace.GetFrame(depth);
        int mix = ~-(-~~-~-~(mixA + -1847667169 + mixB)) ^ -~-~~-~-(-~~(-73433316 - mixA - mixB));
        MethodBase method = frame == null ? null : frame.GetMethod();
        if (frame != null)
            mix ^= -~-~~-~-(-~~(-554771570 + mixA ^ mixB));
        Type caller = method == null ? null : method.DeclaringType;
        if (caller == typeof(RuntimeMethodHandle))
        {
            mix ^= 240771111 - mixA - mixB + depth;
            _callerKind |= CallerKind.RuntimeHandle;
        }
        else if (caller == null)
        {
            mix ^= -~-~-~~-(-~~((-207187012 ^ mixA) + mixB));
            _callerKind |= CallerKind.Unknown;
        }
        else if (caller.Assembly != typeof(TextResolver).Assembly)
        {
            mix ^= mixA + 617786869 ^ mixB;
            _callerKind |= CallerKind.ForeignAssembly;
        }
        else
        {
            mix ^= -~-~-~~-~(240746269 - mixA - mixB) - depth;
            _callerKind |= CallerKind.OwnAssembly;
        }
        _seed += mix;
    }

    /// <summary>
    /// The lock serializes every lookup and all of Decode, which changes the static reader, key and
    /// state. The lock object stays the same even when Grow replaces the table's array. A cached id
    /// returns without touching the stream.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeText(int id)
    {
        StringTable table = _cache;
        lock (table)
        {
            string text = _cache.Find(id);
            if (text != null)
                return text;
            return Decode(id);
        }
    }

    /// <summary>
    /// Loops so that a redirect entry can restart the lookup with a new id; every other path
    /// returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decode(int id)
    {
        int mixA = 1477591778;
        int mixB = 2082976697 ^ mixA;
        while (true)
        {
            int key;
            if (_reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                _state |= 2086717119 - mixA - mixB;
                var name = new StringBuilder();
                // The resource name is built two characters at a time from the low and high halves
                // of computed integers, in varying order.
                int part = mixA + -1406431623 ^ mixB;
                name.Append((char)part).Append((char)(part >> 16));
                part = (-1547670454 ^ mixA) + mixB;
                name.Append((char)(part >> 16)).Append((char)part);
                part = mixA + -1407086992 ^ mixB;
                name.Append((char)part).Append((char)(part >> 16));
                part = (mixA ^ -1545704373) + mixB;
                name.Append((char)(part >> 16)).Append((char)part);
                part = -1407152516 + mixA ^ mixB;
                name.Append((char)(part >> 16)).Append((char)part);
                Stream stream = assembly.GetManifestResourceStream(name.ToString());
                // StackTrace(2) skips Decode and DecodeText, so frame 0 is the code that requested
                // the string, and its declaring type adjusts _state.
                int depth = 2;
                var trace = new StackTrace(depth, false);
                _state ^= 870083277 - mixA + mixB | depth;
                depth -= 2;
                StackFrame frame = trace.GetFrame(depth);
                MethodBase method = frame == null ? null : frame.GetMethod();
                _state ^= depth + (mixA + -870076679 ^ mixB);
                Type caller = method == null ? null : method.DeclaringType;
                if (frame == null)
                    _state ^= (-2082527814 ^ mixA) + mixB;
                bool suspicious = caller == typeof(RuntimeMethodHandle);
                _state ^= 2085106909 - mixA - mixB;
                if (!suspicious)
                {
                    suspicious = caller == null;
                    if (suspicious)
                        _state ^= 2082794282 ^ mixA ^ mixB;
                }
                // trace is never null here, so bit 32 of _state flips only when the caller was
                // RuntimeMethodHandle or had no type.
                if (suspicious == (trace != null))
                    _state ^= 32;
                _state ^= 870083309 - mixA + mixB | depth + 1;

                _reader = new BinaryStreamReader(stream);
                // The first 16-bit value, after an XOR, selects the key layout. Zero means a
                // second value gives the per-entry key length, where -1 means the length is stored
                // with each entry. Any other value is the length of one key shared by all entries.
                short sharedLength = (short)(_reader.ReadInt16() ^ (short)(-~-~-~~-~-~((2082738930 ^ mixA) - mixB)));
                if (sharedLength == 0)
                    _sharedKeyLength = (short)(_reader.ReadInt16() ^ (short)(-~~-~-(-~-~~(870088177 - mixA + mixB))));
                else
                    _sharedKey = _reader.ReadBytes(sharedLength);

                AssemblyName assemblyName;
                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(assembly.FullName);
                }
                // An empty public key token counts as absent, which decides whether the token XOR
                // after decryption can run.
                _publicKeyToken = assemblyName.GetPublicKeyToken();
                if (_publicKeyToken != null && _publicKeyToken.Length == 0)
                    _publicKeyToken = null;

                // The key mixes the constructor's seed, the low 32 bits of GetLicenseKey's result
                // and constants. _seed is then zeroed, so its share is used once.
                key = _seed;
                key ^= 450769285 ^ mixA ^ mixB;
                _seed = 0;
                long licenseKey = AssemblyKeyGenerator.GetLicenseKey();
                key ^= (int)(uint)licenseKey;
                key ^= -1682925969 - mixA - mixB;
                int step = 0;
                int hash = key;
                var iterator = new IteratorHelpers.IntSequenceIterator(mixA + -2085106751 + mixB);
                iterator.initial = hash;
                IValueSource<int> values = ((ISourceHost<int>)iterator).GetAccessor();
                // Each value from the sequence is folded into hash together with a running step,
                // and finally releases the accessor even if iteration throws.
                try
                {
                    while (values.HasValue())
                    {
                        int value = values.GetValue();
                        hash ^= value + step;
                        step += hash >> 3;
                    }
                }
                finally
                {
                    if (values != null)
                        values.Release();
                }
                int folded = hash - (-2077094175 - mixA ^ mixB) ^ mixA + -2117950375 - mixB;
                int offset = (2085103832 - mixA ^ mixB) * folded % (-2057365072 + mixA + mixB);
                key ^= -~-~-~~-~-~(2055591759 - mixA ^ mixB);
                key += offset;
                _state = _state & -1816671435 + mixA + mixB ^ (2085105345 - mixA ^ mixB);
                _key = key;
                // When the CallerKind bits selected by the mask are not set, _state is forced to a
                // fixed value that later comparisons test.
                if (((int)_callerKind & -~-~~-(-~~(-2085106764 + mixA + mixB))) == 0)
                    _state = 2085068227 - mixA ^ mixB;
            }
            else
            {
                key = _key;
            }

            // For one particular _state value, a fixed three-character string is returned without
            // reading the stream.
            if (_state == (2082791415 ^ mixA) - mixB)
            {
                var chars = new char[3];
                chars[0] = (char)(-870076895 + mixA ^ mixB);
                chars[1] = '0';
                chars[2] = (char)((-2082976737 ^ mixA) + mixB);
                return new string(chars);
            }

            // An id only locates an entry together with the derived key, since the offset is the
            // id XORed with the key and two constants.
            int position = id ^ (-928422076 - mixA ^ mixB) ^ key;
            position ^= -815657211 + mixA + mixB;
            _reader.GetStream().Position = position;

            byte[] entryKey;
            if (_sharedKey != null)
            {
                entryKey = _sharedKey;
            }
            else
            {
                short keyLength;
                // A stored per-entry length is also XORed with the entry's position, so the same
                // bytes yield different lengths at different offsets.
                if (_sharedKeyLength == -1)
                    keyLength = (short)(_reader.ReadInt16() ^ (mixA ^ 2082978293 ^ mixB) ^ position);
                else
                    keyLength = _sharedKeyLength;
                if (keyLength == 0)
                {
                    entryKey = null;
                }
                else
                {
                    entryKey = _reader.ReadBytes(keyLength);
                    // Each key byte is XORed with the byte of _key chosen by i & 3. For example, i
                    // = 5 gives shift 8, the second-lowest byte.
                    for (int i = 0; i != entryKey.Length; i++)
                        entryKey[i] ^= (byte)(_key >> ((3 & i) << 3));
                }
            }

            // Once position, key and a constant are removed, the header either equals a redirect
            // marker or holds three flag bits plus the data length.
            int header = _reader.ReadInt32() ^ position ^ -~-~-~-~~-~(mixA + 2055780561 + mixB) ^ key;
            if (header == (mixA ^ -2082976697 ^ mixB))
            {
                // The redirect id puts index 2 in the low byte, then index 0, index 3 and index 1
                // as the top byte, combined with a key-derived value. A cached target returns at
                // once; otherwise the loop reads the target entry.
                byte[] redirect = _reader.ReadBytes(4);
                id = -715996819 + mixA - mixB ^ key;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                string cached = _cache.Find(id);
                if (cached != null)
                    return cached;
                continue;
            }

            bool skipCache = (header & (-62376899 - mixA ^ mixB)) != 0;
            bool compressed = (header & mixA + 203665017 - mixB) != 0;
            bool narrow = (header & (1548235837 - mixA ^ mixB)) != 0;
            header &= -601641352 + mixA - mixB;
            byte[] data = _reader.ReadBytes(header);
            byte[] cipher = entryKey;
            byte salt = cipher[1];
            int length = data.Length;
            // The cipher chains on the previous encrypted byte, starting from a value built from
            // the length and the salt (key byte 1). Key bytes 0 and 2 plus that start seed a
            // 32-bit multiply-add generator.
            byte previous = (byte)(11 + length ^ 7 + salt);
            uint state = (cipher[0] | (uint)cipher[2] << 8) + ((uint)previous << 3);
            ushort keystream = 0;
            for (int i = 0; i < length; i = 1 + i)
            {
                // The generator advances once per two bytes. Its high 16 bits supply the pad: the
                // low byte for the even index and the high byte for the odd one.
                if ((i & 1) == 0)
                {
                    state = state * (uint)(870290820 - mixA + mixB) + (uint)(mixA ^ 2080451962 ^ mixB);
                    keystream = (ushort)(state >> 16);
                }
                byte pad = (byte)keystream;
                keystream >>= 8;
                byte current = data[i];
                // Addition binds tighter than XOR, so each byte is XORed with salt, previous + 3
                // and the pad. previous then takes the encrypted byte, not the result.
                data[i] = (byte)(current ^ salt ^ previous + 3 ^ pad);
                previous = current;
            }

            byte[] plain = data;
            // When token presence disagrees with whether _state differs from a fixed value, each
            // byte is XORed with a token byte rotated left by three bits, repeating every eight
            // bytes.
            if ((_publicKeyToken != null) != (_state != mixA + -868468993 - mixB))
            {
                for (int i = 0; i < header; i = 1 + i)
                {
                    byte tokenByte = _publicKeyToken[i & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    plain[i] = (byte)(plain[i] ^ tokenByte);
                }
            }

            int check = _state - 12;
            int size;
            byte[] content;
            if (!compressed)
            {
                size = header;
                content = plain;
            }
            else
            {
                // Compressed data begins with its 32-bit unpacked size, with byte 2 lowest, then
                // bytes 3 and 0, and byte 1 highest. The packed bytes follow at offset 4.
                size = plain[2] | plain[0] << 16 | plain[3] << 8 | plain[1] << 24;
                content = new byte[size];
                Decompress(plain, 4, content);
            }

            string text;
            // Narrow text maps each byte to one char, but only when the check derived from _state
            // matches; otherwise the bytes are read as UTF-16 little-endian.
            if (narrow && check == (2084518851 ^ mixA ^ mixB))
            {
                var chars = new char[size];
                for (int i = 0; i < size; i++)
                    chars[i] = (char)content[i];
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(content, 0, content.Length);
            }

            // The shift applies to the whole sum, since + binds tighter than <<. On a mismatch the
            // text is replaced by a number formatted with a one-character format string.
            check += mixA + -2085106622 + mixB + (check & 3) << 5;
            if (check != 2086718679 - mixA - mixB)
            {
                int number = id + header ^ (mixA + -869697471 ^ mixB) ^ check & 2085108042 - mixA - mixB;
                var format = new StringBuilder();
                int formatChar = mixA + -2085106661 + mixB;
                format.Append((char)(byte)formatChar);
                text = number.ToString(format.ToString());
            }

            // Entries with the skip flag are decoded on every request. Cached text is interned and
            // stored under the final id, which after a redirect is the target id. At a fixed count
            // the reader is closed and the shared key and token are dropped.
            if (!skipCache)
            {
                text = string.Intern(text);
                _cache.Insert(id, text);
                if (_cache.GetCount() == (2085106591 - mixA ^ mixB))
                {
                    _reader.Close();
                    _reader = null;
                    _sharedKey = null;
                    _publicKeyToken = null;
                }
            }
            return text;
        }
    }

    /// <summary>
    /// Expands a back-reference format in which a flag byte precedes each group of eight items, one
    /// bit per item from the low bit up; the mask starts at 128, so the first shift reaches 256 and
    /// reads a flag byte. A clear bit copies one literal byte. A set bit reads two bytes as a 6-bit
    /// count plus three and a 10-bit distance, so 0x0C 0x05 copies 6 bytes from 5 back.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int mask = 128;
        int flags = 0;
        int length = target.Length;
        while (written < length)
        {
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                flags = source[offset++];
            }
            if ((flags & mask) != 0)
            {
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A distance reaching before the start of target ends decoding early, leaving the
                // remaining bytes zero.
                if (from < 0)
                    return;
                // Copying byte by byte lets a distance shorter than count repeat fresh output, and
                // the copy stops at the end of target.
                while ((count = count - 1) >= 0 && written < length)
                    target[written++] = target[from++];
            }
            else
            {
                target[written++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// Reads little-endian integers through a four-byte buffer. ReadInt16 and ReadInt32 throw
    /// EndOfStreamException on a short stream, while ReadBytes returns what it got.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream _stream;
        private byte[] _buffer;

        public BinaryStreamReader(Stream stream)
        {
            _stream = stream;
            _buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(_buffer[0] | _buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return _buffer[0] | _buffer[1] << 8 | _buffer[2] << 16 | _buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked for; a zero read means end
        /// of stream.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read;
            if (count == 1)
            {
                read = _stream.ReadByte();
                if (read == -1)
                    ThrowEndOfStream();
                _buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = _stream.Read(_buffer, offset, count - offset);
                if (read == 0)
                    ThrowEndOfStream();
                offset += read;
            } while (offset < count);
        }

        public void Close()
        {
            Stream stream = _stream;
            _stream = null;
            if (stream != null)
                stream.Close();
            _buffer = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = _stream.Read(result, total, count);
                if (read == 0)
                    break;
                total += read;
                count -= read;
            } while (count > 0);
            // At end of stream the result is trimmed to the bytes actually read rather than
            // failing.
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }

    /// <summary>
    /// Maps ints to strings by open addressing with linear probing over a power-of-two array. A
    /// slot is empty when its text is null, and the array doubles once more than half the slots are
    /// used.
    /// </summary>
    internal sealed class StringTable
    {
        private StringTableEntry[] _entries;
        private int _count;

        public StringTable()
        {
            _entries = new StringTableEntry[16];
        }

        /// <summary>
        /// The requested capacity is doubled, and the size grows from 16 by doubling until it
        /// reaches that value, so capacity 20 gives 64 slots. If doubling overflows to a negative
        /// value, 16 is used.
        /// </summary>
        public StringTable(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
                size <<= 1;
            if (size < 0)
                size = 16;
            _entries = new StringTableEntry[size];
        }

        public int GetCount()
        {
            return _count;
        }

        /// <summary>
        /// If doubling overflows, the old array is kept. Otherwise entries are re-placed by their
        /// stored hash, so probe chains fit the new size.
        /// </summary>
        private void Grow()
        {
            StringTableEntry[] old = _entries;
            int oldSize = old.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
                return;
            var grown = new StringTableEntry[newSize];
            int count = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string text = old[i].text;
                if (text == null)
                    continue;
                int hash = old[i].hash;
                int slot = hash & newSize - 1;
                while (true)
                {
                    if (grown[slot].text == null)
                    {
                        grown[slot].text = text;
                        grown[slot].hash = hash;
                        count++;
                        break;
                    }
                    slot++;
                    if (slot >= newSize)
                        slot = 0;
                }
            }
            _entries = grown;
            _count = count;
        }

        public string Find(int hash)
        {
            StringTableEntry[] entries = _entries;
            int size = entries.Length;
            // The start slot is the hash masked by size - 1; for example, hash 35 in 16 slots
            // starts at 3. Probing stops at a matching hash or an empty slot.
            int slot = hash & size - 1;
            string result = null;
            while (true)
            {
                if (entries[slot].hash == hash)
                {
                    result = entries[slot].text;
                    break;
                }
                if (entries[slot].text == null)
                    break;
                slot++;
                if (slot >= size)
                    slot = 0;
            }
            return result;
        }

        public void Insert(int hash, string text)
        {
            StringTableEntry[] entries = _entries;
            int size = entries.Length;
            int limit = size >> 1;
            int slot = hash & size - 1;
            while (true)
            {
                int existing = entries[slot].hash;
                bool empty = entries[slot].text == null;
                // A matching hash overwrites the text without changing the count; only a new entry
                // can trigger Grow.
                if (existing == hash || empty)
                {
                    entries[slot].text = text;
                    if (empty)
                    {
                        entries[slot].hash = hash;
                        _count++;
                        if (_count > limit)
                            Grow();
                    }
                    return;
                }
                slot++;
                if (slot >= size)
                    slot = 0;
            }
        }

        internal struct StringTableEntry
        {
            public int hash;
            public string text;
        }
    }
}
