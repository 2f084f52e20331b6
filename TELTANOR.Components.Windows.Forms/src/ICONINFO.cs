/*
 * Describes an icon or cursor by its bitmaps and hotspot.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct ICONINFO
	{
		#region Member Variables

		/// <summary>
		/// True for an icon, false for a cursor; it marshals as a 4-byte BOOL.
		/// </summary>
		public bool fIcon;
		public int xHotspot;
		public int yHotspot;
		/// <summary>
		/// Bitmaps filled in by GetIconInfo belong to the caller, who must delete them.
		/// </summary>
		public IntPtr hbmMask;
		public IntPtr hbmColor;

		#endregion
	}
}
