/*
 * Mirrors the Win32 list-view item record in sequential field order for marshalling; the IntPtr
 * fields take the process's pointer size.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct LVITEM
	{
		#region Member Variables

		public int mask;
		public int iItem;
		public int iSubItem;
		public int state;
		public int stateMask;
		public IntPtr pszText;
		public int cchTextMax;
		public int iImage;
		public IntPtr lParam;
		public int iIndent;

		#endregion
	}
}
