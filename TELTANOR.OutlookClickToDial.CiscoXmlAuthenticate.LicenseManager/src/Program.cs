/*
 * Starts the application on an STA thread, enabling visual styles, then runs MainForm until
 * closed.
 */
using System;
using System.Windows.Forms;

namespace TELTANOR.OutlookClickToDial.CiscoXmlAuthenticate.LicenseManager
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
