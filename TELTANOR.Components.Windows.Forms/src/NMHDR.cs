/*
 * Common header that begins every WM_NOTIFY payload.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct NMHDR
	{
		#region Member Variables

		public System.IntPtr hwndFrom;
		public System.IntPtr idFrom;
		/// <summary>
		/// The notification code tells which larger structure follows.
		/// </summary>
		public int code;

		#endregion
	}
}
