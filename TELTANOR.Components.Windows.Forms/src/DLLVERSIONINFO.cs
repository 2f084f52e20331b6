/*
 * Receives version numbers from a DLL's DllGetVersion export.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DLLVERSIONINFO
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
	internal struct DLLVERSIONINFO
	{
		#region Member Variables

		/// <summary>
		/// Set to the marshaled size, 20 bytes for five ints.
		/// </summary>
		public int cbSize;
		public int dwMajorVersion;
		public int dwMinorVersion;
		public int dwBuildNumber;
		public int dwPlatformID;

		#endregion
	}
}
