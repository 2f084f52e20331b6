using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DSOP_SCOPE_INIT_INFO cbSize MUST be set to: SizeOf(DSOP_INIT_INFO) or Marshal.SizeOf(DSOP_INIT_INFO)
	/// </summary>
	[StructLayout(LayoutKind.Sequential), Serializable]
	internal struct DSOP_SCOPE_INIT_INFO
	{
		#region Member Variables

		/// <summary>
		/// There is no Pack setting, so the pointer fields keep natural alignment.
		/// </summary>
		public int cbSize;
		public int flType;
		public int flScope;
		public DSOP_FILTER FilterFlags;
		/// <summary>
		/// The text these raw UTF-16 pointers refer to must stay valid while the struct is in use.
		/// </summary>
		public unsafe short* pwzDcName;
		public unsafe short* pwzADZPath;
		public unsafe void* hr;

		#endregion
	}
}
