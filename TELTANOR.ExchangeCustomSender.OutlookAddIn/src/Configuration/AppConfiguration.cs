using System;
using System.Configuration;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn.Configuration
{
   /// <summary>
   /// Class that reads the AppSettings section of the .config file to return configuration settings.
   /// </summary>
   /// <remarks>
   /// <para>
   /// We don't use the Settings class (Settings.Settings file) in VSTO with ClickOnce 
   /// because when running using ClickOnce it will save changes to the settings in a 
   /// user.config file in the ClickOnce Data Directory.
   /// That path may change when the application gets a new version,
   /// also, you can't edit CDD files without admin rights.
   /// So it seems the best way to store user-specific settings is to save them in a
   /// inside the user's profile directory.
   /// Another possibility is to save the configuration somewhere in Exchange.
   /// </para>
   /// </remarks>
   internal static class AppConfiguration
   {
      private static bool? showAddressInFromAddressBar;
      private static bool? disableInboxMeetingRequestSearch;

      /// <summary>
      /// Gets a value indicating whether the address is shown in the "From" address bar. 
      /// Default is true.
      /// </summary>
      /// <value><c>true</c> if the address is shown; otherwise, <c>false</c>.</value>
      public static bool ShowAddressInFromAddressBar
      {
         get
         {
            // Read once and cached for the process lifetime; later edits to the .config file take
            // effect only after a restart.
            if (!showAddressInFromAddressBar.HasValue)
            {
               // A missing key means true; a value that is present but not "true" or "false" makes
               // Convert.ToBoolean throw a FormatException on every read, because nothing gets
               // cached.
               if (ConfigurationManager.AppSettings["ShowAddressInFromAddressBar"] != null)
                  showAddressInFromAddressBar = Convert.ToBoolean(ConfigurationManager.AppSettings["ShowAddressInFromAddressBar"]);
               else
                  showAddressInFromAddressBar = true;
            }

            return showAddressInFromAddressBar.Value;
         }
      }

      /// <summary>
      /// Gets a value indicating whether the search for meeting requests in the inbox is disabled.
      /// Default is true.
      /// </summary>
      /// <value><c>true</c> if the search is disabled; otherwise, <c>false</c>.</value>
      public static bool DisableInboxMeetingRequestSearch
      {
         get
         {
            // Cached the same way as ShowAddressInFromAddressBar, with a missing key also meaning
            // true.
            if (!disableInboxMeetingRequestSearch.HasValue)
            {
               if (ConfigurationManager.AppSettings["DisableInboxMeetingRequestSearch"] != null)
                  disableInboxMeetingRequestSearch = Convert.ToBoolean(ConfigurationManager.AppSettings["DisableInboxMeetingRequestSearch"]);
               else
                  disableInboxMeetingRequestSearch = true;
            }

            return disableInboxMeetingRequestSearch.Value;
         }
      }
   }
}
