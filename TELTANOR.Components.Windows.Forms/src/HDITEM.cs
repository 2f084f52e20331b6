/*
 * Describes one header control item for get and set messages.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct HDITEM
	{
		#region Member Variables

		/// <summary>
		/// Bits in mask decide which of the fields below are read or filled.
		/// </summary>
		public uint mask;
		public int cxy;
		[MarshalAs(UnmanagedType.LPTStr)]public string pszText;
		public IntPtr hbm;
		public int cchTextMax;
		public int fmt;
		public int lParam;
		public int iImage;
		public int iOrder;

		#endregion
	}
}
