using System;
using System.Runtime.Serialization;

namespace TELTANOR.AutoUpdate.Core
{
  /// <summary>
  /// The latest release of a product as the update service describes it (the same JSON reply the
  /// TELTANOR.Components.AutoUpdate client reads).
  /// </summary>
  [DataContract]
  public class VersionDetails
  {
    [DataMember(Name = "latestVersion")]
    private string latestVersion;

    public Version LatestVersion
    {
      get { return latestVersion == null ? null : new Version(latestVersion); }
    }

    [DataMember(Name = "downloadUrl")]
    public string DownloadUrl { get; set; }

    [DataMember(Name = "fileSizeBytes")]
    public long FileSizeBytes { get; set; }

    /// <summary>
    /// SHA-1 of the installer as lower-case hex.
    /// </summary>
    [DataMember(Name = "sha1Hash")]
    public string Sha1Hash { get; set; }

    /// <summary>
    /// True when the release is newer than the running program.
    /// </summary>
    public bool IsNewerVersion
    {
      get { return LatestVersion != null && LatestVersion > AutoUpdateService.CurrentVersion; }
    }
  }
}
