using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Base of the balloon tooltip extenders: title, icon and the tip per control.
	/// </summary>
	public abstract class BalloonToolTipBase : Component
	{
		private string title;
		private ToolTipIcon icon;

		/// <summary>
		/// Gets or sets the title shown in the balloon.
		/// </summary>
		[Category("Appearance"), DefaultValue(null), Description("The title of the balloon.")]
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				OnTitleChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the icon shown in the balloon.
		/// </summary>
		[Category("Appearance"), DefaultValue(ToolTipIcon.None), Description("The icon of the balloon.")]
		public ToolTipIcon Icon
		{
			get { return icon; }
			set
			{
				icon = value;
				OnIconChanged(EventArgs.Empty);
			}
		}

		protected virtual void OnTitleChanged(EventArgs e)
		{
		}

		protected virtual void OnIconChanged(EventArgs e)
		{
		}

		/// <summary>
		/// Associates the tip text with the control.
		/// </summary>
		public abstract void SetToolTip(Control control, string caption);
	}
}
