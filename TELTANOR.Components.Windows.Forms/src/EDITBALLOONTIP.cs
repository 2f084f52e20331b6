/*
 * Carries the title, text and icon for an edit control balloon tip.
 */
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct EDITBALLOONTIP
	{
		#region Member Variables

		/// <summary>
		/// Must hold the structure's marshaled size.
		/// </summary>
		public int cbStruct;
		[MarshalAs(UnmanagedType.LPWStr)] public string pszTitle;
		[MarshalAs(UnmanagedType.LPWStr)] public string pszText;
		/// <summary>
		/// TTI icon constant; BalloonIcon's values 0 to 3 use the same numbers.
		/// </summary>
		public int ttiIcon;

		#endregion
	}
}
