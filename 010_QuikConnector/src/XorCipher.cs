/// <summary>
/// Transforms the data array in place and returns it; key needs at least three bytes. A keystream
/// from a running state, one key byte and the previous input byte are XORed into each byte, so
/// output depends on byte order.
/// </summary>
internal static class XorCipher
{
    public static byte[] Transform(byte[] key, byte[] data)
    {
        byte k1 = key[1];
        int count = data.Length;
        byte pad = (byte)((count + 11) ^ (k1 + 7));
        uint @base = (uint)(key[0] | (key[2] << 8)) + ((uint)pad << 3);
        ushort salt = 0;

        for (int i = 0; i < count; i++)
        {
            if ((i & 1) == 0)
            {
                @base = ((@base*214013 + 2531011));
                salt = (ushort)(@base >> 16);
            }

            byte shift = (byte) salt;
            salt = (ushort) (salt >> 8);

            #region Decrypt

            byte temp = data[i];
            data[i] = (byte) (temp ^ k1 ^ (pad + 3) ^ shift);
            pad = temp;

            #endregion
        }

        return data;
    }
}
