using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TELTANOR.Components.Text;

namespace TELTANOR.Components.Activation.BusinessLogic
{
    public static class EncryptionHelpers {
        /// <summary>
        /// The UTF-8 bytes of the key become the DES key directly, so the string must encode to 8
        /// bytes, such as 8 ASCII characters.
        /// </summary>
        internal static string Encrypt(string text, string key)
        {
            // Encode the key into a byte object
            byte[] btyKey = Encoding.UTF8.GetBytes(key);
            return (Encrypt(text, btyKey));
        }

        internal static string Encrypt(string text, byte[] key)
        {
            byte[] btyValue = Encoding.UTF8.GetBytes(text);

            // This IV must match the one in Decrypt byte for byte, or text encrypted here will not
            // decrypt there.
            byte[] btyIV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };

            MemoryStream objMemoryStream = new MemoryStream();  // memorystream is of type System.IO
            DESCryptoServiceProvider objDESCryptoServiceProvider = new DESCryptoServiceProvider();  // CryptoServiceProvider is of type System.Security.Cryptography
            ICryptoTransform objICryptoTransform = objDESCryptoServiceProvider.CreateEncryptor(key, btyIV);
            CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, objICryptoTransform, CryptoStreamMode.Write); // CryptoStream is of type System.Security.Cryptography

            // Scramble the string
            objCryptoStream.Write(btyValue, 0, btyValue.Length);
            // Writes the padded last block. DES works in 8-byte blocks, so 5 bytes of text become
            // 8 bytes and 12 Base64 characters.
            objCryptoStream.FlushFinalBlock();

            // Convert the memory stream to an array and convert that to string
            byte[] objT = objMemoryStream.ToArray();
            return (Convert.ToBase64String(objT));
        }

        // Overloaded method to decrypt
        internal static string Decrypt(string text, string key)
        {
            // Encode the key into a byte object
            byte[] btyKey = Encoding.UTF8.GetBytes(key);
            return (Decrypt(text, btyKey));
        }

        internal static string Decrypt(string text, byte[] key)
        {
            byte[] btyIV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };

            // Input that is not valid Base64 throws here, before any decryption.
            byte[] btyValue = Convert.FromBase64String(text);

            DESCryptoServiceProvider objCryptoService = new DESCryptoServiceProvider();
            MemoryStream objMemoryStream = new MemoryStream();
            ICryptoTransform objICryptoTransform = objCryptoService.CreateDecryptor(key, btyIV);
            CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, objICryptoTransform, CryptoStreamMode.Write);

            // Write and decrypt the actual value
            objCryptoStream.Write(btyValue, 0, btyValue.Length);
            objCryptoStream.FlushFinalBlock();

            // Convert the memory stream into an array and turn that into a string
            byte[] objR = objMemoryStream.ToArray();
            return (Encoding.UTF8.GetString(objR));
        }
        /// <summary>
        /// Callers compare against the upper-cased hex digest minus its first two characters. If
        /// HexConverter yields two characters per byte, the 20-byte SHA-1 digest gives 38
        /// characters.
        /// </summary>
        public static string HashPassword(string password)
        {
            // create hash
            SHA1 Sha1 = SHA1.Create();

            // use UTF-8 to get bytes
            byte[] dataBytes = Encoding.UTF8.GetBytes(password);

            // hash the bytes
            byte[] hashedBytes = Sha1.ComputeHash(dataBytes);

            // get hexstring (without the dash seperators)
            string hashedstr = HexConverter.ToHexString(hashedBytes, true);

            // strip off the first two chars and return the result
            string RetVal = hashedstr.ToUpper().Substring(2, hashedstr.Length - 2);

            return RetVal;
        }
    }
}
