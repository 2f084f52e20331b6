/*
 * Pairs the uplevel filter flags with the downlevel flags used for one picker scope.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DSOP_FILTER
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
	internal struct DSOP_FILTER
	{
		#region Member Variables

		public DSOP_UPLEVEL_FILTER Uplevel;
		/// <summary>
		/// Takes DSOP_DOWNLEVEL_FILTER bits such as the
		/// ActiveDirectoryObjectPickerDialogDownlevelFilters values.
		/// </summary>
		public int flDownlevel;

		#endregion
	}
}
