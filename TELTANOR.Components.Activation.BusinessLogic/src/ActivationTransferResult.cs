namespace TELTANOR.Components.Activation.BusinessLogic
{
  /// <summary>
  /// The answer of the licence web service to a request to transfer an activation.
  /// </summary>
  public enum ActivationTransferResult
  {
    /// <summary>The service could not be reached or gave no usable answer.</summary>
    CommunicationsError = 0,
    TransferSuccess,
    SourceProductBlocked,
    IncorrectLogin,
    InvalidActivationCode,
    TransferTooRecent
  }
}
