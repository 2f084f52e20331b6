using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// SCROLLINFO; a class, so GetScrollInfo fills the instance it is given.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class SCROLLINFO
	{
		#region Member Variables

		public int cbSize;
		public int fMask;
		public int nMin;
		public int nMax;
		public int nPage;
		public int nPos;
		public int nTrackPos;

		#endregion
	}
}
