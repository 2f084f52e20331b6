/*
 * Checks that Click to Dial's settings survive a save and a reload, that a truncated configuration
 * file leaves the loaded values alone, and that the start-at-logon switch writes and removes a
 * value under the current user's Run key. ClickToDialStore sends the local application data folder
 * to a scratch folder from its static constructor. Each test's constructor calls Use, so the
 * redirect is in place and checked before AppSettings is first touched. The "Machine state"
 * collection makes these tests take turns with the others that share this state.
 */
using System;
using System.IO;
using Microsoft.Win32;
using TELTANOR.OutlookClickToDial.BusinessLogic;
using Xunit;

namespace TELTANOR.Tests.ClickToDial
{
    /// <summary>Points the user's local application data (where Click to Dial keeps Configuration.xml) at a scratch folder.</summary>
    public static class ClickToDialStore
    {
        /// <summary>
        /// A new GUID for each run, so separate runs never read or overwrite each other's
        /// Configuration.xml.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "teltanor-clicktodial-" + Guid.NewGuid().ToString("N"));

        public static string ConfigurationFile => Path.Combine(Folder, "Contoso Telephony", "Outlook Click to Dial", "Configuration.xml");

        static ClickToDialStore()
        {
            // The static constructor runs before Folder or Use is first reached, so the variable
            // is set before any settings path is worked out.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        public static void Use()
        {
            // Use only asserts; calling it forces the static constructor to run, and it stops the
            // test before anything is saved outside the scratch folder.
            Assert.StartsWith(Folder, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }
    }

    [Collection("Machine state")]
    public class SettingsTests
    {
        public SettingsTests()
        {
            // xUnit builds a new instance for each test, so the check runs before every test.
            ClickToDialStore.Use();
        }

        [Fact]
        public void SettingsAreSavedAndReloaded()
        {
            AppSettings.Current.IPPhoneHostname = "127.0.0.1:18080";
            AppSettings.Current.HomeAreaCodes = new[] { "212", "646" };
            AppSettings.Current.Line = 2;
            AppSettings.Current.SaveChanges();
            // Changed after the save and never saved, so the reload below must bring back the
            // saved hostname.
            AppSettings.Current.IPPhoneHostname = "changed";

            AppSettings.RefreshSettings();
            Assert.True(File.Exists(ClickToDialStore.ConfigurationFile));
            Assert.Equal("127.0.0.1:18080", AppSettings.Current.IPPhoneHostname);
            Assert.Equal(new[] { "212", "646" }, AppSettings.Current.HomeAreaCodes);
            Assert.Equal(2, AppSettings.Current.Line);

            // A truncated file keeps the loaded settings, and its mutex is free for a save from another thread.
            File.WriteAllText(ClickToDialStore.ConfigurationFile, File.ReadAllText(ClickToDialStore.ConfigurationFile).Substring(0, 60));
            // The file now holds only its first 60 characters, which is not readable XML.
            AppSettings.RefreshSettings();
            Assert.Equal("127.0.0.1:18080", AppSettings.Current.IPPhoneHostname);
            // Wait returns false after 10 seconds instead of throwing, so a save that stays
            // blocked fails this assertion rather than hanging the run.
            Assert.True(System.Threading.Tasks.Task.Run(() => AppSettings.Current.SaveChanges()).Wait(10000));
        }

        [Fact]
        public void StartAtLogonWritesTheRunValue()
        {
            // CreateSubKey opens the key if it exists and creates it otherwise.
            using (var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                AppSettings.Current.AutomaticallyLaunch = true;
                Assert.True(AppSettings.Current.AutomaticallyLaunch);
                Assert.EndsWith("ClickToDialTray.exe\" /background", (string)run.GetValue("ClickToDial"));
                AppSettings.Current.AutomaticallyLaunch = false;
                // Turning the switch off removes the value entirely instead of leaving it empty.
                Assert.Null(run.GetValue("ClickToDial"));
            }
        }
    }
}
