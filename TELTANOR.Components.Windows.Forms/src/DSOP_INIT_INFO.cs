/*
 * Mirrors a native initialization record field by field, so the sequential layout keeps the
 * unmanaged field offsets; its pointer fields are why the struct is declared unsafe.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DSOP_INIT_INFO cbSize MUST be set to: SizeOf(DSOP_INIT_INFO) or Marshal.SizeOf(DSOP_INIT_INFO)
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct DSOP_INIT_INFO
	{
		#region Member Variables

		public int cbSize;
		[MarshalAs(UnmanagedType.LPWStr)] public string pwzTargetComputer;
		/// <summary>
		/// The number of records that aDsScopeInfos points to.
		/// </summary>
		public int cDsScopeInfos;
		public DSOP_SCOPE_INIT_INFO* aDsScopeInfos;
		public int flOptions;
		/// <summary>
		/// The number of names that apwzAttributeNames points to.
		/// </summary>
		public int cAttributesToFetch;
		public void* apwzAttributeNames;

		#endregion
	}
}
