using System;

namespace TELTANOR.AutoUpdate.Core
{
  /// <summary>
  /// Carries the details of the newer release found by an update check.
  /// </summary>
  public class UpdateAvailableEventArgs : EventArgs
  {
    public UpdateAvailableEventArgs(VersionDetails updateDetails)
    {
      UpdateDetails = updateDetails;
    }

    public VersionDetails UpdateDetails { get; }
  }
}
