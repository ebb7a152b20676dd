/*
 * Encrypts and decrypts with Rijndael under a 16-byte key derived from the password by
 * PasswordDeriveBytes. The byte-array overloads do the work. The string overloads add UTF-8
 * encoding and Base64 around them. Both directions derive the key identically, so ciphertext made
 * here decrypts here with the same password.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

public sealed class EncryptionHelper
{
    public static byte[] Encrypt(byte[] data, string password)
    {
        var algorithm = Rijndael.Create();
        var encryptor = algorithm.CreateEncryptor(new PasswordDeriveBytes(password, null).GetBytes(16), new byte[16]);
        var output = new MemoryStream();
        var cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
        cryptoStream.Write(data, 0, data.Length);
        // Writes the padded final block; without this the last partial block would be missing from
        // the output.
        cryptoStream.FlushFinalBlock();
        return output.ToArray();
    }
    public static string Encrypt(string text, string password)
    {
        // UTF-8 bytes are encrypted, then Base64-encoded so the result is text; the string Decrypt
        // undoes these steps in reverse.
        return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text), password));
    }
    public static byte[] Decrypt(byte[] data, string password)
    {
        var decryptStream = CreateDecryptStream(data, password);
        var output = new MemoryStream();
        decryptStream.CopyTo(output);
        return output.ToArray();
    }
    public static string Decrypt(string text, string password)
    {
        var decryptStream = CreateDecryptStream(Convert.FromBase64String(text), password);
        // StreamReader defaults to UTF-8, matching the encoding used when encrypting.
        var reader = new StreamReader(decryptStream);
        return reader.ReadToEnd();
    }
    /// <summary>
    /// Returns a read-mode stream over the ciphertext, so callers obtain plaintext by reading it to
    /// the end.
    /// </summary>
    private static CryptoStream CreateDecryptStream(byte[] data, string password)
    {
        var algorithm = Rijndael.Create();
        var decryptor = algorithm.CreateDecryptor(new PasswordDeriveBytes(password, null).GetBytes(16), new byte[16]);
        var input = new MemoryStream(data);
        return new CryptoStream(input, decryptor, CryptoStreamMode.Read);
    }
}
