using System;

namespace TELTANOR.Components.Exchange.Ldap
{
    /// <summary>
    /// Raised when a directory bind or search fails; the directory's own error is the inner
    /// exception.
    /// </summary>
    public class ActiveDirectoryException : Exception
    {
        public ActiveDirectoryException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
