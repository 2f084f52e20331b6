using System.Diagnostics;      // for Process object

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// The class exists to provide all shared utilitarian methods related
	/// to the UI. Helper methods from the middle tier as well as few
	/// simple utility routines must appear in this class.
	/// </summary>
	internal sealed class UIHelpers
	{
        /// <summary>
        /// This is a private constructor to ensure the class cannot be instantiated by the user.
        /// </summary>
        private UIHelpers()
        {
        }

        /// <summary>
        /// Opens the specified URL with the user's default handler.
        /// </summary>
        /// <param name="url"></param>
        public static void OpenUrl(
            string url)
        {
		    // On .NET Framework this goes through the shell, so the URL opens in whatever browser
		    // is registered as default. If no handler exists, the Win32Exception is not caught
		    // here and reaches the caller. Mono's shell cannot open a URL, so elsewhere the
		    // desktop's opener is run instead.
		    if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
		        Process.Start("xdg-open", "\"" + url + "\"");
		    else
		        Process.Start(url);
        }
    }
}
