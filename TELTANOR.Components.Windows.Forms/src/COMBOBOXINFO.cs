/*
 * Receives combo box details from GetComboBoxInfo: the item and button rectangles, the button
 * state and the child window handles.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// COMBOBOXINFO
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct COMBOBOXINFO
	{
		#region Member Variables

		/// <summary>
		/// Must be set to the structure's marshaled size before the call.
		/// </summary>
		public int cbSize;
		public RECT rcItem;
		public RECT rcButton;
		public int stateButton;
		public IntPtr hwndCombo;
		public IntPtr hwndEdit;
		public IntPtr hwndList;

		#endregion
	}
}
