namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// The exception that is thrown when the activation store cannot be read or written.
  /// </summary>
  [Serializable]
  public class ActivationException : Exception
  {
    public ActivationException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    protected ActivationException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
