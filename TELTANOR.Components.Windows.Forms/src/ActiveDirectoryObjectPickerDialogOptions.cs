using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Represents possible dialog behavior options.
	/// </summary>
	[Flags]
	public enum ActiveDirectoryObjectPickerDialogOptions
	{
		/// <summary>
		/// Allow the user to select multiple objects.
		/// </summary>
		DSOP_FLAG_MULTISELECT = 0x00000001,
		/// <summary>
		/// Skip the target computer via DC check (cross forest selection).
		/// </summary>
		DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002,
	}
}
