/*
 * Native pair of 32-bit coordinates.
 */
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// POINT aka POINTAPI
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct POINT
	{
		#region Member Variables

		public int x;
		public int y;

		#endregion
	}
}
