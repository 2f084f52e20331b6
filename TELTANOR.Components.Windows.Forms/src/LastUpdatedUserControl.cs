/*
 * Shows a user name and a timestamp in two read-only text boxes, and exposes both as bindable
 * object properties that use DBNull for empty. Each setter raises its change event only when the
 * displayed text actually changes. The date is shown in local time and read back as UTC.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Displays the user who last updated an item and the date of the update.
	/// </summary>
	public class LastUpdatedUserControl : Windows8UserControl
	{
		private Container components;
		private Label lastUpdatedLabel;
		private TextBox lastUpdatedUserTextBox;
		private TextBox lastUpdatedDateTextBox;

		public LastUpdatedUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region LastUpdatedUser Property
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Bindable(true)]
		public object LastUpdatedUser
		{
			get
			{
				// Empty text maps to DBNull, so a bound data source receives a database null
				// rather than an empty string.
				return lastUpdatedUserTextBox.Text.Length==0 ? DBNull.Value : (object) lastUpdatedUserTextBox.Text;
			}
			set
			{
				// An equal string leaves the text and event untouched. DBNull clears the box, and
				// any value that is neither DBNull nor a string fails the cast below.
				if (value == null || !value.Equals(lastUpdatedUserTextBox.Text))
				{
					if (Convert.IsDBNull(value))
					{
						lastUpdatedUserTextBox.Text = string.Empty;
					}
					else
					{
						var lastUpdatedUser = (string) value;
						lastUpdatedUserTextBox.Text = lastUpdatedUser;
					}
					OnLastUpdatedUserChanged(EventArgs.Empty);
				}
			}
		}

		private event EventHandler lastUpdatedUserChanged;

		public event EventHandler LastUpdatedUserChanged
		{
			add { lastUpdatedUserChanged += value; }
			remove { lastUpdatedUserChanged -= value; }
		}

		protected virtual void OnLastUpdatedUserChanged(EventArgs e)
		{
			if (lastUpdatedUserChanged != null)
			{
				lastUpdatedUserChanged(this, e);
			}
		}
		#endregion

		#region LastUpdatedDate Property
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Bindable(true)]
		public object LastUpdatedDate
		{
			get
			{
				// Parses the displayed local time back and converts it to UTC. The text keeps only
				// whole seconds, so milliseconds set earlier are not returned.
				return lastUpdatedDateTextBox.Text.Length==0 ? DBNull.Value : (object) Convert.ToDateTime(lastUpdatedDateTextBox.Text).ToUniversalTime();
			}
			set
			{
				if (Convert.IsDBNull(value))
				{
					if (lastUpdatedDateTextBox.Text.Length > 0)
					{
						lastUpdatedDateTextBox.Text = string.Empty;
						OnLastUpdatedDateChanged(EventArgs.Empty);	
					}
				}
				else
				{
					var lastUpdatedDate = (DateTime) value;
					// The value is converted to local time and formatted with seconds precision.
					// Two values differing only below one second give the same text, so no change
					// event is raised.
					string textBoxText = lastUpdatedDate.ToLocalTime().ToString("d-MMM-yyyy H:mm:ss");
					if (textBoxText != lastUpdatedDateTextBox.Text)
					{
						lastUpdatedDateTextBox.Text = textBoxText;
						OnLastUpdatedDateChanged(EventArgs.Empty);	
					}
				}
			}
		}

		private event EventHandler lastUpdatedDateChanged;

		public event EventHandler LastUpdatedDateChanged
		{
			add { lastUpdatedDateChanged += value; }
			remove { lastUpdatedDateChanged -= value; }
		}

		protected virtual void OnLastUpdatedDateChanged(EventArgs e)
		{
			if (lastUpdatedDateChanged != null)
			{
				lastUpdatedDateChanged(this, e);
			}
		}
		#endregion

		#region Control Overrides

		/// <summary>
		/// Every resize keeps the requested position and width but forces a height of 24, so the
		/// designer Size of 424×21 also ends up 24 high.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			const int requiredHeight = 24;
			base.SetBoundsCore(x, y, width, requiredHeight, specified);
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lastUpdatedLabel = new Label();
			this.lastUpdatedUserTextBox = new TextBox();
			this.lastUpdatedDateTextBox = new TextBox();
			this.SuspendLayout();
			// 
			// lastUpdatedLabel
			// 
			this.lastUpdatedLabel.Location = new Point(0, 3);
			this.lastUpdatedLabel.Name = "lastUpdatedLabel";
			this.lastUpdatedLabel.Size = new Size(86, 14);
			this.lastUpdatedLabel.TabIndex = 0;
			this.lastUpdatedLabel.Text = "Last Updated:";
			// 
			// lastUpdatedUserTextBox
			// 
			this.lastUpdatedUserTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lastUpdatedUserTextBox.Location = new Point(96, 0);
			this.lastUpdatedUserTextBox.Name = "lastUpdatedUserTextBox";
			this.lastUpdatedUserTextBox.ReadOnly = true;
			this.lastUpdatedUserTextBox.Size = new Size(184, 22);
			this.lastUpdatedUserTextBox.TabIndex = 1;
			// 
			// lastUpdatedDateTextBox
			// 
			this.lastUpdatedDateTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lastUpdatedDateTextBox.Location = new Point(288, 0);
			this.lastUpdatedDateTextBox.Name = "lastUpdatedDateTextBox";
			this.lastUpdatedDateTextBox.ReadOnly = true;
			this.lastUpdatedDateTextBox.Size = new Size(136, 22);
			this.lastUpdatedDateTextBox.TabIndex = 2;
			// 
			// LastUpdatedUserControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.Controls.Add(this.lastUpdatedDateTextBox);
			this.Controls.Add(this.lastUpdatedUserTextBox);
			this.Controls.Add(this.lastUpdatedLabel);
			this.Name = "LastUpdatedUserControl";
			this.Size = new Size(424, 21);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
