using System;

namespace TELTANOR.Components.Activation
{
    /// <summary>
    /// Raised when the activation store cannot be read or written, or the licence server cannot be reached.
    /// </summary>
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
