using System;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	public static class FormExtensions
	{
		private const uint SW_RESTORE = 9;
		private const int MF_STRING = 0x0000;
		private const int MF_SEPARATOR = 0x0800;

		public static void Restore(this Form form)
		{
			// SW_RESTORE returns a minimized or maximized window to its normal size and position.
			NativeMethods.ShowWindow(form.Handle, SW_RESTORE);
		}

		/// <summary>
		/// The command ID comes back as the WM_SYSCOMMAND wParam, so the form must handle that ID
		/// in its WndProc.
		/// </summary>
		public static void AddSystemMenuItem(this Form form, string menuItemText, int commandID)
		{
			// get a handle to the window menu
			var formHandle = new System.Runtime.InteropServices.HandleRef(form, form.Handle);
			// Passing false returns the live system menu for editing instead of resetting it to
			// the default.
			IntPtr menuHandle = NativeMethods.GetSystemMenu(formHandle, false);

			// append a menu item to the window's system menu
			var menuHandleRef = new System.Runtime.InteropServices.HandleRef(form, menuHandle);
			NativeMethods.AppendMenu(menuHandleRef, MF_STRING, commandID, menuItemText);
		}

		public static void AddSystemMenuSeparator(this Form form)
		{
			// get a handle to the window menu
			var formHandle = new System.Runtime.InteropServices.HandleRef(form, form.Handle);
			IntPtr menuHandle = NativeMethods.GetSystemMenu(formHandle, false);

			// append a separator menu item to the window's system menu
			var menuHandleRef = new System.Runtime.InteropServices.HandleRef(form, menuHandle);
			// A separator carries no command ID or text.
			NativeMethods.AppendMenu(menuHandleRef, MF_SEPARATOR, 0, null);
		}
	}
}
