using System.Diagnostics;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// Opens web pages and new e-mails in the user's default programs.
    /// </summary>
    public static class ProcessLauncher
    {
        /// <summary>
        /// Opens the URL in the default browser.
        /// </summary>
        /// <param name="url">The URL.</param>
        public static void LaunchBrowser(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Opens a new e-mail to the address in the default mail program.
        /// </summary>
        /// <param name="emailAddress">The recipient's address.</param>
        public static void CreateEmail(string emailAddress)
        {
            Process.Start("mailto:" + emailAddress);
        }
    }
}
