using System;
using System.IO;
using System.Security.Cryptography;

namespace TELTANOR.Components.AutoUpdate
{
    /// <summary>
    /// Computes the checksum the update service gives for an update file.
    /// </summary>
    public static class FileChecksumCalculator
    {
        /// <summary>
        /// The SHA-1 of the file as lower-case hex.
        /// </summary>
        public static string ComputeSha1(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
