// Opens Click to Dial's options dialog (023) the way the tray program it was made for would: the settings it loads and
// saves are the user's Click to Dial settings, read by every dial.
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.OutlookClickToDial.Windows.Forms;

[assembly: AssemblyProductID("OCD01")]

namespace ClickToDialOptions
{
	internal static class Program
	{
		[STAThread]
		private static int Main()
		{
			Application.EnableVisualStyles();
			// Windows always has the per-user Run key that "start at logon" writes to; Mono's own registry starts
			// without it.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Dispose();
			using (var optionsForm = new OptionsForm())
			{
				return (int)optionsForm.ShowDialog();
			}
		}
	}
}
