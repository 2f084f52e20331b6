using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace TELTANOR.AutoUpdate.Core
{
  /// <summary>
  /// Asks the update service for the latest release of a product. The service is the one
  /// TELTANOR.Components.AutoUpdate asks: its address is the url attribute of the autoUpdate
  /// element of the program's configuration file, declared with
  /// System.Configuration.SingleTagSectionHandler or as TELTANOR.Components.AutoUpdate's section.
  /// </summary>
  public static class AutoUpdateService
  {
    private const string DefaultUrl = "https://delivery.vendor.example/api/v2/AutoUpdate/LatestVersion";

    private static Assembly EntryAssembly
    {
      get { return Assembly.GetEntryAssembly() ?? typeof(AutoUpdateService).Assembly; }
    }

    /// <summary>
    /// The product name of the running program, shown in the update prompts.
    /// </summary>
    public static string ProductName
    {
      get
      {
        var attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(EntryAssembly, typeof(AssemblyProductAttribute));
        return attribute != null ? attribute.Product : EntryAssembly.GetName().Name;
      }
    }

    internal static Version CurrentVersion
    {
      get { return EntryAssembly.GetName().Version; }
    }

    private static string Url
    {
      get
      {
        var section = ConfigurationManager.GetSection("autoUpdate");
        var url = (section as IDictionary)?["url"] as string
          ?? (section as ConfigurationElement)?.ElementInformation.Properties["url"]?.Value as string;
        return string.IsNullOrEmpty(url) ? DefaultUrl : url;
      }
    }

    /// <summary>
    /// True when the service offers a release of the product newer than the running program.
    /// </summary>
    public static bool IsUpdateRequired(string productName)
    {
      var updateDetails = GetUpdateDetails(productName, Environment.Is64BitProcess ? Platform.x64 : Platform.x86);
      return updateDetails != null && updateDetails.IsNewerVersion;
    }

    /// <summary>
    /// Returns the latest release of the product for the platform, or null when the service
    /// knows no release of it.
    /// </summary>
    public static VersionDetails GetUpdateDetails(string productName, Platform platform)
    {
      var url = string.Format("{0}?ProductName={1}&Platform={2}", Url, Uri.EscapeDataString(productName),
        platform.ToString().ToLowerInvariant());
      try
      {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Accept = "application/json";
        request.UserAgent = string.Format("{0}/{1}", ProductName, CurrentVersion);
        using (var response = (HttpWebResponse)request.GetResponse())
        using (var stream = response.GetResponseStream())
        {
          var memoryStream = new MemoryStream();
          stream.CopyTo(memoryStream);
          if (memoryStream.Length == 0) return null;
          memoryStream.Position = 0;
          return (VersionDetails)new DataContractJsonSerializer(typeof(VersionDetails)).ReadObject(memoryStream);
        }
      }
      catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
      {
        return null;
      }
      catch (WebException ex)
      {
        throw new AutoUpdateException(string.Format("Unable to connect to the update service. {0}", ex.Message), ex);
      }
      catch (SerializationException ex)
      {
        throw new AutoUpdateException(string.Format("The update service sent an answer that cannot be read. {0}", ex.Message), ex);
      }
    }
  }
}
