/*
 * Describes one object the picker returns in its selection list.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential), Serializable]
	internal struct DS_SELECTION
	{
		#region Member Variables

		/// <summary>
		/// Each string is copied from a native wide string.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)] public string pwzName;
		[MarshalAs(UnmanagedType.LPWStr)] public string pwzADsPath;
		[MarshalAs(UnmanagedType.LPWStr)] public string pwzClass;
		[MarshalAs(UnmanagedType.LPWStr)] public string pwzUPN;
		/// <summary>
		/// Points to the fetched attribute values; it stays a raw pointer.
		/// </summary>
		public IntPtr pvarFetchedAttributes;
		/// <summary>
		/// Tells which scope type the object came from.
		/// </summary>
		public uint flScopeType;
		#endregion
	}
}
