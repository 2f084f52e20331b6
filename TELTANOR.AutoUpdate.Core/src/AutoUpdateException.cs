using System;

namespace TELTANOR.AutoUpdate.Core
{
  /// <summary>
  /// Thrown when the update service cannot be reached or gives an answer that cannot be read.
  /// </summary>
  [Serializable]
  public class AutoUpdateException : Exception
  {
    public AutoUpdateException(string message)
      : base(message)
    {
    }

    public AutoUpdateException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
