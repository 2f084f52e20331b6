/*
 * Describes one tooltip tool for the Unicode tooltip messages, so lpszText is marshaled as a wide
 * string.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// TOOLINFO (Unicode, for the TTM_*W messages).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct TOOLINFO
	{
		#region Member Variables

		/// <summary>
		/// cbSize is set to the marshaled size of the struct before the struct is sent.
		/// </summary>
		public int cbSize;
		public int uFlags;
		public IntPtr hwnd;
		public IntPtr uId;
		public RECT rect;
		public IntPtr hinst;
		[MarshalAs(UnmanagedType.LPWStr)] public string lpszText;
		public IntPtr lParam;

		#endregion
	}
}
