/*
 * Reserves a random, unused path with a given extension in the system temp folder and deletes that
 * file on disposal; the caller creates the file.
 */
using System;
using System.IO;

namespace TELTANOR.Components.AutoUpdate
{
    public sealed class TemporaryFile : IDisposable
    {
        public TemporaryFile(string extension)
        {
            var tempFolder = System.IO.Path.GetTempPath();
            Path = GetTempFilePath(tempFolder, extension);
        }

        public string Path {get; set;}

        private static string GetTempFilePath(string tempFolder, string extension)
        {
            var randomFilename = System.IO.Path.GetRandomFileName();
            // GetRandomFileName yields a name like "abcdefgh.xyz", so dropping four characters and
            // appending ".msi" gives "abcdefgh.msi".
            var filename = randomFilename.Substring(0, randomFilename.Length - 4) + extension;
            var path = System.IO.Path.Combine(tempFolder, filename);
            // On a collision, a new random name is tried recursively.
            if (File.Exists(path))
                return GetTempFilePath(tempFolder, extension);
            return path;
        }

        public void Dispose()
        {
            try
            {
                if (File.Exists(Path))
                    File.Delete(Path);
                // Path is cleared only if deletion did not throw; ignored errors leave it set.
                Path = null;
            }
            catch (IOException)
            {
                // ignored
            }
            catch (UnauthorizedAccessException)
            {
                // ignored
            }
        }
    }
}
