using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct NMHDR
	{
		#region Member Variables

		public System.IntPtr hwndFrom;
		public int idFrom;
		public int code;

		#endregion
	}
}
