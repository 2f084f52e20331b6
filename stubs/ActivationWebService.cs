// Stand-in for the family-B licence web service (the SOAP/ASMX service that validates activation and
// trial extension codes, transfers activations and completes transfers) and for its generated client
// proxy, which 007 lacks. Compiled into 007 (TELTANOR.Components.Activation.BusinessLogic).
// The stand-in has issued no licence and knows no account, so it refuses every request.
namespace TELTANOR.Components.Activation.BusinessLogic
{
  using System;
  using System.Collections.Generic;

  internal class ActivationWebService : IDisposable
  {
    // Licences and accounts this service knows of: none.
    private static readonly HashSet<string> issuedCodes = new HashSet<string>();
    private static readonly Dictionary<string, string> accountPasswordHashes = new Dictionary<string, string>();

    public bool ValidateActivationCode(string productID, string requestCode, string activationCode)
    {
      return issuedCodes.Contains(productID + "|" + requestCode + "|" + activationCode);
    }

    public bool ValidateTrialExtendCode(string productID, string requestCode, string trialExtendCode, int extensionCount)
    {
      return issuedCodes.Contains(productID + "|" + requestCode + "|" + trialExtendCode + "|" + extensionCount);
    }

    public ActivationTransferResult TransferActivation(string email, string passwordHash, string requestCode, string activationCode, string challenge)
    {
      // With no account known, every login is wrong; a known login would still hold no licence.
      string knownHash;
      if (email != null && accountPasswordHashes.TryGetValue(email, out knownHash) && knownHash == passwordHash)
      {
        return ActivationTransferResult.InvalidActivationCode;
      }

      return ActivationTransferResult.IncorrectLogin;
    }

    public bool CompleteActivationTransfer(string email, string passwordHash, string requestCode, string activationCode, string challenge)
    {
      return this.TransferActivation(email, passwordHash, requestCode, activationCode, challenge) == ActivationTransferResult.TransferSuccess;
    }

    public void Dispose()
    {
    }
  }
}
