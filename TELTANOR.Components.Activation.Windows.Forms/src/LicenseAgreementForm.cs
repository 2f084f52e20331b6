/*
 * Displays a read-only licence text, loaded from the form's resources, in a fixed dialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// Shows the License Agreement accepted during installation.
	/// </summary>
	internal class LicenseAgreementForm : Form
	{
		#region Declarations
		private TextBox licenseAgreementTextBox;
		private Button okButton;
		#endregion

		#region Constructors
		public LicenseAgreementForm()
		{
			InitializeComponent();
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// OK is both the accept and the cancel button, so Enter and Escape each close the dialog
		/// with OK.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(LicenseAgreementForm));
			licenseAgreementTextBox = new TextBox();
			okButton = new Button();
			SuspendLayout();
			//
			// licenseAgreementTextBox
			//
			licenseAgreementTextBox.BackColor = Color.White;
			licenseAgreementTextBox.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			licenseAgreementTextBox.Location = new Point(8, 8);
			licenseAgreementTextBox.Multiline = true;
			licenseAgreementTextBox.Name = "licenseAgreementTextBox";
			licenseAgreementTextBox.ReadOnly = true;
			licenseAgreementTextBox.ScrollBars = ScrollBars.Vertical;
			licenseAgreementTextBox.Size = new Size(560, 352);
			licenseAgreementTextBox.TabIndex = 0;
			licenseAgreementTextBox.Text = resources.GetString("licenseAgreementTextBox.Text");
			//
			// okButton
			//
			okButton.DialogResult = DialogResult.OK;
			okButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			okButton.Location = new Point(493, 368);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 1;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			//
			// LicenseAgreementForm
			//
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = okButton;
			ClientSize = new Size(576, 400);
			Controls.Add(okButton);
			Controls.Add(licenseAgreementTextBox);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LicenseAgreementForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "License Agreement";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
