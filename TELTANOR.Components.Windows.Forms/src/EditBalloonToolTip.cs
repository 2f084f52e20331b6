using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Shows a balloon tip on the edit field of a text box or a combo box (EM_SHOWBALLOONTIP).
	/// Off Windows the tip is a balloon <see cref="ToolTip"/> below the control.
	/// </summary>
	public class EditBalloonToolTip : Component
	{
		private const int EM_SHOWBALLOONTIP = 0x1503;

		private BalloonIcon icon = BalloonIcon.None;
		private string title;
		private ToolTip toolTip;

		/// <summary>
		/// Gets whether edit balloon tips can be shown (Windows XP and later, or off Windows).
		/// </summary>
		public static bool IsSupported
		{
			get { return !NativeMethods.IsWindows || Environment.OSVersion.Version >= new Version(5, 1); }
		}

		/// <summary>
		/// Gets or sets the icon of the balloon.
		/// </summary>
		[DefaultValue(BalloonIcon.None)]
		public BalloonIcon Icon
		{
			get { return icon; }
			set { icon = value; }
		}

		/// <summary>
		/// Gets or sets the title of the balloon.
		/// </summary>
		[DefaultValue(null)]
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// Shows the balloon with the text on the control's edit field.
		/// </summary>
		public void SetToolTip(Control control, string text)
		{
			if (!NativeMethods.IsWindows)
			{
				if (toolTip == null)
					toolTip = new ToolTip();
				toolTip.IsBalloon = true;
				toolTip.ToolTipTitle = title ?? string.Empty;
				toolTip.ToolTipIcon = (ToolTipIcon)icon;
				toolTip.Show(text, control, 0, control.Height, 5000);
				return;
			}

			IntPtr hwndEdit = control.Handle;
			ComboBox comboBox = control as ComboBox;
			if (comboBox != null)
			{
				var info = new COMBOBOXINFO();
				info.cbSize = Marshal.SizeOf(info);
				NativeMethods.GetComboBoxInfo(new HandleRef(comboBox, comboBox.Handle), ref info);
				hwndEdit = info.hwndEdit;
			}

			var tip = new EDITBALLOONTIP();
			tip.cbStruct = Marshal.SizeOf(tip);
			tip.pszTitle = title;
			tip.pszText = text;
			tip.ttiIcon = (int)icon;
			NativeMethods.SendMessage(new HandleRef(control, hwndEdit), EM_SHOWBALLOONTIP, IntPtr.Zero, ref tip);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && toolTip != null)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
