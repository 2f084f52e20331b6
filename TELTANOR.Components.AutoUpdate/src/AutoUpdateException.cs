using System;

namespace TELTANOR.Components.AutoUpdate
{
    /// <summary>
    /// Thrown when the update service or the update file cannot be reached, the download fails its
    /// integrity check or the installer cannot be started.
    /// </summary>
    [Serializable]
    public class AutoUpdateException : Exception
    {
        public AutoUpdateException(string message) : base(message)
        {
        }

        public AutoUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
