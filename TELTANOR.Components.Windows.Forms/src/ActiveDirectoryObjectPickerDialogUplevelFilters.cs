using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Specifies the type of a selection filter that is valid for a selection in uplevel (Active Directory) domains.
	/// </summary>
	[Flags]
	public enum ActiveDirectoryObjectPickerDialogUplevelFilters
	{
		DSOP_FILTER_INCLUDE_ADVANCED_VIEW = 0x0001,
		DSOP_FILTER_USERS = 0x0002,
		DSOP_FILTER_BUILTIN_GROUPS = 0x0004,
		DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x0008,
		DSOP_FILTER_UNIVERSAL_GROUPS_DL = 0x0010,
		DSOP_FILTER_UNIVERSAL_GROUPS_SE = 0x0020,
		DSOP_FILTER_GLOBAL_GROUPS_DL = 0x0040,
		DSOP_FILTER_GLOBAL_GROUPS_SE = 0x0080,
		DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL = 0x0100,
		DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE = 0x0200,
		DSOP_FILTER_CONTACTS = 0x0400,
		DSOP_FILTER_COMPUTERS = 0x0800
	}
}
