/*
 * Holds a rectangle as four edge coordinates in the Win32 RECT layout. Sequential layout keeps the
 * fields in declared order so native code reads them, as inside TOOLINFO.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// RECT: left, top, right and bottom edges.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), Serializable]
	internal struct RECT
	{
		#region Member Variables

		public int left;
		public int top;
		public int right;
		public int bottom;

		#endregion

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
}
