using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct NMHDR
	{
		#region Member Variables

		public System.IntPtr hwndFrom;
		private System.IntPtr idFromPtr;
		public int code;

		public int idFrom
		{
			get { return (int)idFromPtr.ToInt64(); }
			set { idFromPtr = (System.IntPtr)value; }
		}

		#endregion
	}
}
