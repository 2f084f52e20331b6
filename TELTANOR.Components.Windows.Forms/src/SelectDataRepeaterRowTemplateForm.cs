/*
 * Modal dialog that lets the user pick a class name to use as a TemplateRow. The designer sets
 * DataRepeaterRows before showing it. On load the form either shrinks to hide the note panel, when
 * the combo box shows a name, or reveals the note. OK resolves the chosen name through the
 * designer host and tries to create an instance. The dialog closes with OK only if that succeeds,
 * and TemplateRow then resolves the name again for the caller.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;

namespace TELTANOR.Components.Windows.Forms
{
	internal class SelectDataRepeaterRowTemplateForm : Form
	{
		private Container components = null;
		private Label selectDataRepeaterRowLabel;
		private ComboBox dataRepeaterRowsComboBox;
		private Button okButton;
		private Button cancelButton;
		private Panel notePanel;
		private Label noteLabel;
		private Label dataRepeaterRowsLabel;
		/// <summary>
		/// Supplied by the constructor and used to turn type names into Type objects.
		/// </summary>
		private IDesignerHost designerHost;

		public SelectDataRepeaterRowTemplateForm(IDesignerHost designerHost)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.designerHost = designerHost;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.selectDataRepeaterRowLabel = new System.Windows.Forms.Label();
			this.dataRepeaterRowsComboBox = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.dataRepeaterRowsLabel = new System.Windows.Forms.Label();
			this.notePanel = new System.Windows.Forms.Panel();
			this.noteLabel = new System.Windows.Forms.Label();
			this.notePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectDataRepeaterRowLabel
			// 
			this.selectDataRepeaterRowLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.selectDataRepeaterRowLabel.Location = new System.Drawing.Point(8, 16);
			this.selectDataRepeaterRowLabel.Name = "selectDataRepeaterRowLabel";
			this.selectDataRepeaterRowLabel.Size = new System.Drawing.Size(256, 16);
			this.selectDataRepeaterRowLabel.TabIndex = 0;
			this.selectDataRepeaterRowLabel.Text = "Select a DataRepeaterRow to use as a template:";
			// 
			// dataRepeaterRowsComboBox
			// 
			this.dataRepeaterRowsComboBox.Location = new System.Drawing.Point(120, 40);
			this.dataRepeaterRowsComboBox.Name = "dataRepeaterRowsComboBox";
			this.dataRepeaterRowsComboBox.Size = new System.Drawing.Size(416, 21);
			this.dataRepeaterRowsComboBox.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(376, 80);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(456, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// dataRepeaterRowsLabel
			// 
			this.dataRepeaterRowsLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dataRepeaterRowsLabel.Location = new System.Drawing.Point(8, 43);
			this.dataRepeaterRowsLabel.Name = "dataRepeaterRowsLabel";
			this.dataRepeaterRowsLabel.Size = new System.Drawing.Size(112, 16);
			this.dataRepeaterRowsLabel.TabIndex = 4;
			this.dataRepeaterRowsLabel.Text = "&DataRepeaterRows:";
			// 
			// notePanel
			// 
			this.notePanel.BackColor = System.Drawing.Color.LightYellow;
			this.notePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.notePanel.Controls.Add(this.noteLabel);
			this.notePanel.Location = new System.Drawing.Point(8, 112);
			this.notePanel.Name = "notePanel";
			this.notePanel.Size = new System.Drawing.Size(528, 48);
			this.notePanel.TabIndex = 5;
			this.notePanel.Visible = false;
			// 
			// noteLabel
			// 
			this.noteLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.noteLabel.Location = new System.Drawing.Point(8, 8);
			this.noteLabel.Name = "noteLabel";
			this.noteLabel.Size = new System.Drawing.Size(512, 32);
			this.noteLabel.TabIndex = 0;
			this.noteLabel.Text = "No DataRepeaterRows were found in the current project. To create a DataRepeaterRo" +
				"w, add an Inherited UserControl to the project and select DataRepeaterRow as the" +
				" base class.";
			// 
			// SelectDataRepeaterRowTemplateForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(546, 168);
			this.Controls.Add(this.notePanel);
			this.Controls.Add(this.dataRepeaterRowsLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.dataRepeaterRowsComboBox);
			this.Controls.Add(this.selectDataRepeaterRowLabel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "SelectDataRepeaterRowTemplateForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select DataRepeaterRow Template";
			this.Load += new System.EventHandler(this.SelectDataRepeaterRowTemplateForm_Load);
			this.notePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Get or set the DataRepeaterRows list
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		public object DataRepeaterRows
		{
			get
			{
				return dataRepeaterRowsComboBox.DataSource;
			}
			set
			{
				// Binding fills the combo box, and with a non-empty list the first entry becomes
				// its text, which Load checks.
				dataRepeaterRowsComboBox.DataSource = value;
			}
		}

		/// <summary>
		/// Get the TemplateRow
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public Type TemplateRow
		{
			get
			{
				try
				{
					// Uses Text rather than the selected item, so a hand-typed name is resolved
					// too; any failure yields null.
					return designerHost.GetType(dataRepeaterRowsComboBox.Text);
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Tests if a type can be created before closing the dialog
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void okButton_Click(object sender, EventArgs e)
		{
			Type templateRowType = null;
			try
			{
				templateRowType = designerHost.GetType(dataRepeaterRowsComboBox.Text);
				// The instance is created only to prove that a public parameterless constructor
				// exists, and is then discarded. An unresolved name gives a null type, which makes
				// CreateInstance throw into the catch.
				Activator.CreateInstance(templateRowType);
				// Setting DialogResult closes the modal dialog; on failure it is not set, so the
				// dialog stays open.
				DialogResult = DialogResult.OK;
			}
			catch
			{
				// If resolution failed, the raw combo text is reported instead of a type name.
				string typeName = templateRowType != null ? templateRowType.FullName : dataRepeaterRowsComboBox.Text;
				string message = string.Format("Unable to create an instance of {0}.\r\nPlease make sure that the type exists and that the class has a parameterless public constructor.", typeName);
				MessageBox.Show(message, "Select DataRepeaterRow Template", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Close the dialog without applying changes
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			// The designer treats any result other than OK as no change.
			Close();
		}

		private void SelectDataRepeaterRowTemplateForm_Load(object sender, EventArgs e)
		{
			if (dataRepeaterRowsComboBox.Text.Length > 0)
			{
				// Removes the panel plus its 8-pixel gap: 48 + 8 = 56, so the client height of 168
				// becomes 112, the panel's top edge.
				this.Height -= notePanel.Height + 8;
			}
			else
			{
				notePanel.Visible = true;
			}
		}
	}
}
