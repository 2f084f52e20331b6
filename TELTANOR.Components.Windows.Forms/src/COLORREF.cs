/*
 * Mirrors the 32-bit Win32 COLORREF: with Pack = 1 the four bytes sit in red, green, blue order.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// COLORREF
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
	internal struct COLORREF
	{
		#region Member Variables

		public byte r;
		public byte g;
		public byte b;
		/// <summary>
		/// Padding byte that completes the 4-byte value; it maps to the high byte of COLORREF,
		/// which stays zero.
		/// </summary>
		private byte unused;

		#endregion
	}
}
