/*
 * Decodes Ascii85-style text into bytes. Each group of five characters from '!' to 'u' is read as
 * a base-85 number, most significant digit first, and WriteBlock writes it as four big-endian
 * bytes into a MemoryStream, which is then copied out and disposed. A 'z' at a group boundary
 * stands for four zero bytes, and a partial group at the end is padded and trimmed.
 */
using System;
using System.IO;

internal static class Base85Codec
    {
        private static readonly uint[] base85pow = new uint[]
        {
            85 * 85 * 85 * 85, 85 * 85 * 85, 85 * 85, 85, 1
        };

        public static byte[] Decode(string input)
        {
            if (input == null)
            {
                throw new Exception();
            }
            // Объявление и инициализация потока вывода данных с расчётом размера, чтобы перераспределение памяти не требовалось.
            MemoryStream stream = new MemoryStream((input.Length * 4) / 5);

            try
            {
                int count = 0;
                uint value = 0;
                string s = input;

                foreach (char c in s)
                {
                    if (c == 'z' && count == 0) // z - это не страшно, но только если в начале 5-и байтового блока
                    {
                        // value is always zero here, because it starts at zero and is reset after
                        // every full group, so this writes four zero bytes.
                        WriteBlock(stream, value, 0);
                    }
                    else
                    {
                        if (c < '!' || c > 'u') // z нельзя посередине или конце блока
                        {
                            throw new Exception();
                        }

                        // checked turns a group above 0xFFFFFFFF into an OverflowException; a
                        // group starting with 't' is already too large, since 83 * 85^4 exceeds
                        // it.
                        value = checked(value + base85pow[count] * (uint)(c - '!'));
                        ++count;
                        if (count == 5)
                        {
                            WriteBlock(stream, value, 0);
                            count = 0;
                            value = 0;
                        }
                    }
                }

                // A single leftover character carries fewer than eight bits, so it cannot encode
                // even one byte.
                if (count == 1)
                {
                    throw new Exception();
                }

                if (count > 1)
                {
                    // The missing digits are filled with 84, the highest digit, and only count - 1
                    // bytes are kept. For example, 3 leftover characters give num 2, and
                    // WriteBlock writes the top two bytes.
                    for (int i = count; i < 5; ++i)
                    {
                        value = checked(value + 84 * base85pow[i]);
                    }
                    WriteBlock(stream, value, 5 - count);
                }

                return stream.ToArray();
            }
            finally
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Writes the bytes of value high byte first and stops early, so that 4 - num bytes come
        /// out; num 0 writes all four.
        /// </summary>
        private static void WriteBlock(Stream stream, uint value, int num)
        {
            Stream s = stream;

            s.WriteByte((byte)(value >> 24));
            if (num == 3)
            {
                return;
            }

            stream.WriteByte((byte)((value >> 16) & 0xff));
            if (num == 2)
            {
                return;
            }

            stream.WriteByte((byte)((value >> 8) & 0xff));
            if (num == 1)
            {
                return;
            }

            stream.WriteByte((byte)((value) & 0xff));
        }
    }
