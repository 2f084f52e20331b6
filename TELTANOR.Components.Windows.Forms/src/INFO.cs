/*
 * Carries a size, a parent window, message and caption strings and a banner bitmap handle to
 * native code.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct INFO
	{
		#region Member Variables

		/// <summary>
		/// Must be set to the marshaled size.
		/// </summary>
		public int cbSize;
		public IntPtr hwndParent;
		[MarshalAs(UnmanagedType.LPWStr)] public string pszMessageText;
		[MarshalAs(UnmanagedType.LPWStr)] public string pszCaptionText;
		public IntPtr hbmBanner;

		#endregion
	}
}
