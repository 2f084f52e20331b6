/*
 * Turns a string into Base64 DES ciphertext and back, using a built-in key and a fixed
 * initialization vector. Decrypt reverses Encrypt only when given the same key and IV, so changing
 * either makes stored values unreadable. The key is the UTF-8 bytes of EncryptionKey, and these
 * must be exactly 8 bytes long, the DES key length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    class EncryptionHelpers
    {
        const string EncryptionKey = "ChangeMe";

        public static string Encrypt(string text)
        {
            byte[] key = Encoding.UTF8.GetBytes(EncryptionKey);
            return Encrypt(text, key);
        }

        static string Encrypt(string text, byte[] key)
        {
            // The text is encoded as UTF-8 here and decoded as UTF-8 in Decrypt, so any character
            // round-trips.
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            byte[] iv = {0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef};

            MemoryStream memoryStream = new MemoryStream();

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            ICryptoTransform encryptor = cryptoProvider.CreateEncryptor(key, iv);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(buffer, 0, buffer.Length);
            // FlushFinalBlock writes the final padded block. Without it the last block would be
            // missing from the output.
            cryptoStream.FlushFinalBlock();

            byte[] array = memoryStream.ToArray();

            // Base64 lets the ciphertext be stored as a string.
            return Convert.ToBase64String(array);
        }

        public static string Decrypt(string text)
        {
            byte[] key = Encoding.UTF8.GetBytes(EncryptionKey);
            return Decrypt(text, key);
        }

        /// <summary>
        /// Public, so callers can decrypt with a key other than the built-in one.
        /// </summary>
        public static string Decrypt(string text, byte[] key)
        {
            byte[] iv = {0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef};
            // Input that is not valid Base64 throws here, before any decryption is attempted.
            byte[] buffer = Convert.FromBase64String(text);
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform decryptor = cryptoProvider.CreateDecryptor(key, iv);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);
            cryptoStream.Write(buffer, 0, buffer.Length);
            cryptoStream.FlushFinalBlock();

            byte[] returnBuffer = memoryStream.ToArray();

            // The bytes are decoded as UTF-8, matching the encoding used in Encrypt.
            return Encoding.UTF8.GetString(returnBuffer);
        }
    }
}
