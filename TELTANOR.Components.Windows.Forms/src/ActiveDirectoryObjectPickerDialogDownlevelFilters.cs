using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Specifies the type of a selection filter that is valid for a selection in Windows NT 4.0 domains.
	/// </summary>
	[Flags]
	public enum ActiveDirectoryObjectPickerDialogDownlevelFilters
	{
		/// <summary>
		/// The filter applies to user entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_USERS = 0x0001,
		/// <summary>
		/// The filter applies to local group entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = 0x0002,
		/// <summary>
		/// The filter applies to global group entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = 0x0004,
		/// <summary>
		/// The filter applies to computer entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_COMPUTERS = 0x0008,
		/// <summary>
		/// The filter applies to world entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_WORLD = 0x0010,
		/// <summary>
		/// 	The filter applies to authenticated user entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER = 0x0020,
		/// <summary>
		/// The filter applies to anonymous entities. Each value is a single bit, so filters combine
		/// with bitwise OR without overlap; for example USERS | COMPUTERS gives 0x0009.
		/// EXCLUDE_BUILTIN_GROUPS narrows a selection rather than naming an entity type. The
		/// highest value, 0x100000, still fits the int underlying type.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_ANONYMOUS = 0x0040,
		/// <summary>
		/// The filter applies to batch entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_BATCH = 0x0080,
		/// <summary>
		/// The filter applies to creator owner entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER = 0x0100,
		/// <summary>
		/// The filter applies to creator group entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP = 0x0200,
		/// <summary>
		/// The filter applies to dial up entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_DIALUP = 0x0400,
		/// <summary>
		/// The filter applies to interactive user entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_INTERACTIVE = 0x0800,
		/// <summary>
		/// The filter applies to network user entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_NETWORK = 0x1000,
		/// <summary>
		/// The filter applies to service entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_SERVICE = 0x2000,
		/// <summary>
		/// The filter applies to system entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_SYSTEM = 0x4000,
		/// <summary>
		/// If set, built-in groups should not be included in the list of security principals.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = 0x8000,
		/// <summary>
		/// The filter applies to terminal server entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER = 0x10000,
		/// <summary>
		/// The filter applies to all well known SID entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = 0x20000,
		/// <summary>
		/// The filter applies to local service entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE = 0x40000,
		/// <summary>
		/// The filter applies to network service entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE = 0x80000,
		/// <summary>
		/// The filter applies to remote logon entities.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON = 0x100000
	}
}
