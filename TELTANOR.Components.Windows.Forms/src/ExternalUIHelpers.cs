using System.Diagnostics;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Starts programs outside the application.
	/// </summary>
	public static class ExternalUIHelpers
	{
		/// <summary>
		/// Opens the address in the default browser.
		/// </summary>
		/// <param name="url">The address to open.</param>
		public static void LaunchBrowser(string url)
		{
			Process.Start(url);
		}
	}
}
