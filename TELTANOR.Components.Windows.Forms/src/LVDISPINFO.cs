/*
 * Lays out a list view display-info notification.
 */
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct LVDISPINFO
	{
		#region Member Variables

		/// <summary>
		/// The header comes first, so a notification pointer can be read as NMHDR.
		/// </summary>
		public NMHDR hdr;
		public LVITEM item;

		#endregion
	}
}
