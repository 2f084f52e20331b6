/*
 * Holds the uplevel filter flags for the object picker, split by domain mode.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DSOP_UPLEVEL_FILTER
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
	internal struct DSOP_UPLEVEL_FILTER
	{
		#region Member Variables

		/// <summary>
		/// Flags applied in both mixed-mode and native-mode domains.
		/// </summary>
		public int flBothModes;
		public int flMixedModeOnly;
		public int flNativeModeOnly;

		#endregion
	}
}
