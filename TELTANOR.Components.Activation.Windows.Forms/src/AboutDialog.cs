using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TELTANOR.AutoUpdate.Windows.Forms;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// Summary description for AboutDialog.
	/// </summary>
	public class AboutDialog : Form
	{
		#region Declarations
		/// <summary>
		/// Null when the dialog is opened without activation support; the Load handler and both
		/// button handlers read it.
		/// </summary>
		private readonly ActivationWizard activationWizard;
		private IContainer components;
		private Label copyrightWarningLabel;
		private Button okButton;
		private Label productNameLabel;
		private Label techSupportLabel;
		private Label copyrightLabel;
		private ExtendedLinkLabel emailExtendedLinkLabel;
		private ExtendedLinkLabel websiteExtendedLinkLabel;
		private ExtendedLinkLabel checkForUpdateExtendedLinkLabel;
		private Button activateButton;
		private Label productVersionLabel;
		private PictureBox logoPictureBox;
		private Label activationCodeLabel;
		private Label activationCodeLabel2;
		private Button transferActivationButton;
		#endregion

		#region Constructors
		/// <summary>
		/// activationWizard may be null. The Load handler then hides every activation control, so
		/// the activate and transfer handlers only run when a wizard was given.
		/// </summary>
		public AboutDialog(ActivationWizard activationWizard)
		{
			// Must run first, because every control field is created there and the label
			// assignments below would otherwise hit null references.
			InitializeComponent();

			this.activationWizard = activationWizard;
			Text = "About " + AppInformation.ProductName;
			productNameLabel.Text = AppInformation.ProductName;
			if (AppInformation.Version != null) productVersionLabel.Text = AppInformation.Version.ToString();
			if (AppInformation.Copyright != null) copyrightLabel.Text = AppInformation.Copyright;
		}
		#endregion

		#region Properties
		public string ProductName
		{
			get { return productNameLabel.Text; }
			// Keeps the window title in step with the label, as the constructor does.
			set
			{ productNameLabel.Text = value; Text = "About " + value; }
		}

		/// <summary>
		/// When null, update checks use AppInformation.ProductName instead.
		/// </summary>
		public string AutoUpdateProductName
		{ get; set; }

		/// <summary>
		/// Setting this replaces the version text that the constructor took from
		/// AppInformation.Version.
		/// </summary>
		public string ProductVersion
		{
			get { return productVersionLabel.Text; }
			set { productVersionLabel.Text = value; }
		}

		/// <summary>
		/// The link starts hidden in the designer, so callers must set this to true for it to
		/// appear.
		/// </summary>
		public bool ShowCheckForUpdate
		{
			get { return checkForUpdateExtendedLinkLabel.Visible; }
			set { checkForUpdateExtendedLinkLabel.Visible = value; }
		}
		#endregion

		private void AboutDialog_Load(object sender, EventArgs e)
		{
			if (activationWizard == null)
			{
				activateButton.Visible = false;
				transferActivationButton.Visible = false;
				activationCodeLabel.Visible = false;
				activationCodeLabel2.Visible = false;
			}
			else
			{
				// Both buttons sit at the same spot (184, 272), so exactly one of them is shown at
				// a time.
				activateButton.Visible = !activationWizard.ActivationService.ActivationProduct.IsActivated;
				transferActivationButton.Visible = activationWizard.ActivationService.ActivationProduct.IsActivated;
				if (activationWizard.ActivationService.ActivationProduct.IsActivated)
				{
					activationCodeLabel.Visible = true;
					activationCodeLabel2.Visible = true;
					activationCodeLabel2.Text = activationWizard.ActivationService.ActivationProduct.ActivationCode;
				}
				else
				{
					activationCodeLabel.Visible = false;
					activationCodeLabel2.Visible = false;
				}
			}
			// Focus starts on OK rather than on whichever activation button is visible.
			ActiveControl = okButton;
		}

        private void websiteExtendedLinkLabel_Click(object sender, LinkClickedEventArgs e)
        {
            // The label text is launched as it stands, so it must remain a full URL.
            UIHelpers.OpenUrl(websiteExtendedLinkLabel.Text);
        }

        private void emailExtendedLinkLabel_Click(object sender, LinkClickedEventArgs e)
        {
            // The mailto: prefix makes the shell hand the address to the default mail client.
            UIHelpers.OpenUrl("mailto:" + emailExtendedLinkLabel.Text);
        }

        private void checkForUpdateExtendedLinkLabel_Click(object sender, LinkClickedEventArgs e)
        {
            UpdateClient.CheckForUpdates(this, AutoUpdateProductName ?? AppInformation.ProductName);
        }

		private void activateButton_Click(object sender, EventArgs e)
		{
			// The form is disposed on leaving the using block, and any result other than OK, such
			// as Cancel or closing the window, leaves the labels and buttons as they were.
			using (var activationForm = new MainForm(activationWizard))
				if (activationForm.ShowDialog(this) == DialogResult.OK)
				{
					// The code is read back from the wizard only after an OK result, and then the
					// button pair swaps.
					activationCodeLabel2.Text = activationWizard.ActivationService.ActivationProduct.ActivationCode;
					activationCodeLabel.Visible = true;
					activationCodeLabel2.Visible = true;
					activateButton.Visible = false;
					transferActivationButton.Visible = true;
				}
		}

		private void transferActivationButton_Click(object sender, EventArgs e)
		{
			using (var transferForm = new MainForm(activationWizard))
			{
				// Must come before ShowDialog so the dialog opens on the transfer page rather than
				// the activation start.
				transferForm.ShowTransferActivationPage();
				// On any other result, the code labels stay visible and the transfer button
				// remains in place.
				if (transferForm.ShowDialog(this) == DialogResult.OK)
				{
					activationCodeLabel.Visible = false;
					activationCodeLabel2.Visible = false;
					// Cleared so a stale code cannot show again before the product is reactivated.
					activationCodeLabel2.Text = string.Empty;
					transferActivationButton.Visible = false;
					activateButton.Visible = true;
				}
			}
		}

		#region Dispose method
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds every control with placeholder text, such as "[Product Name]", that the
		/// constructor later overwrites. The OK button is both AcceptButton and CancelButton and
		/// carries DialogResult.OK, so Enter, Escape and a click all close the dialog with OK.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(AboutDialog));
			copyrightWarningLabel = new Label();
			okButton = new Button();
			productNameLabel = new Label();
			productVersionLabel = new Label();
			copyrightLabel = new Label();
			techSupportLabel = new Label();
			activateButton = new Button();
			logoPictureBox = new PictureBox();
			activationCodeLabel = new Label();
			activationCodeLabel2 = new Label();
			transferActivationButton = new Button();
			checkForUpdateExtendedLinkLabel = new ExtendedLinkLabel();
			websiteExtendedLinkLabel = new ExtendedLinkLabel();
			emailExtendedLinkLabel = new ExtendedLinkLabel();
			((ISupportInitialize)logoPictureBox).BeginInit();
			SuspendLayout();
			//
			// copyrightWarningLabel
			//
			copyrightWarningLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			copyrightWarningLabel.Location = new Point(184, 192);
			copyrightWarningLabel.Name = "copyrightWarningLabel";
			copyrightWarningLabel.Size = new Size(344, 72);
			copyrightWarningLabel.TabIndex = 9;
			copyrightWarningLabel.Text = resources.GetString("copyrightWarningLabel.Text");
			//
			// okButton
			//
			okButton.BackColor = SystemColors.Control;
			okButton.DialogResult = DialogResult.OK;
			okButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			okButton.Location = new Point(448, 272);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 12;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			//
			// productNameLabel
			//
			productNameLabel.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
			productNameLabel.Location = new Point(184, 8);
			productNameLabel.Name = "productNameLabel";
			productNameLabel.Size = new Size(344, 24);
			productNameLabel.TabIndex = 0;
			productNameLabel.Text = "[Product Name]";
			//
			// productVersionLabel
			//
			productVersionLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			productVersionLabel.Location = new Point(184, 32);
			productVersionLabel.Name = "productVersionLabel";
			productVersionLabel.Size = new Size(344, 16);
			productVersionLabel.TabIndex = 1;
			productVersionLabel.Text = "[Product Version]";
			//
			// copyrightLabel
			//
			copyrightLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			copyrightLabel.Location = new Point(184, 107);
			copyrightLabel.Name = "copyrightLabel";
			copyrightLabel.Size = new Size(344, 16);
			copyrightLabel.TabIndex = 5;
			copyrightLabel.Text = "© 2003-2017 Northwind Labs. All rights reserved.";
			//
			// techSupportLabel
			//
			techSupportLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			techSupportLabel.Location = new Point(184, 128);
			techSupportLabel.Name = "techSupportLabel";
			techSupportLabel.Size = new Size(344, 16);
			techSupportLabel.TabIndex = 6;
			techSupportLabel.Text = "For Technical Support, call +61 2 5550 0100, or email";
			//
			// activateButton
			//
			activateButton.BackColor = SystemColors.Control;
			activateButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			activateButton.Location = new Point(184, 272);
			activateButton.Name = "activateButton";
			activateButton.Size = new Size(83, 23);
			activateButton.TabIndex = 10;
			activateButton.Text = "&Activate...";
			activateButton.UseVisualStyleBackColor = true;
			activateButton.Visible = false;
			activateButton.Click += activateButton_Click;
			//
			// logoPictureBox
			//
			logoPictureBox.BackColor = Color.White;
			logoPictureBox.Image = (Image)resources.GetObject("logoPictureBox.Image");
			logoPictureBox.Location = new Point(0, 0);
			logoPictureBox.Name = "logoPictureBox";
			logoPictureBox.Padding = new Padding(10);
			logoPictureBox.Size = new Size(160, 304);
			logoPictureBox.TabIndex = 11;
			logoPictureBox.TabStop = false;
			//
			// activationCodeLabel
			//
			activationCodeLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			activationCodeLabel.Location = new Point(184, 83);
			activationCodeLabel.Name = "activationCodeLabel";
			activationCodeLabel.Size = new Size(96, 16);
			activationCodeLabel.TabIndex = 3;
			activationCodeLabel.Text = "Activation Code:";
			activationCodeLabel.Visible = false;
			//
			// activationCodeLabel2
			//
			activationCodeLabel2.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			activationCodeLabel2.Location = new Point(288, 83);
			activationCodeLabel2.Name = "activationCodeLabel2";
			activationCodeLabel2.Size = new Size(240, 16);
			activationCodeLabel2.TabIndex = 4;
			activationCodeLabel2.Visible = false;
			//
			// transferActivationButton
			//
			transferActivationButton.BackColor = SystemColors.Control;
			transferActivationButton.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			transferActivationButton.Location = new Point(184, 272);
			transferActivationButton.Name = "transferActivationButton";
			transferActivationButton.Size = new Size(133, 23);
			transferActivationButton.TabIndex = 11;
			transferActivationButton.Text = "&Transfer Activation...";
			transferActivationButton.UseVisualStyleBackColor = true;
			transferActivationButton.Visible = false;
			transferActivationButton.Click += transferActivationButton_Click;
			//
			// checkForUpdateExtendedLinkLabel
			//
			checkForUpdateExtendedLinkLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			checkForUpdateExtendedLinkLabel.Location = new Point(186, 56);
			checkForUpdateExtendedLinkLabel.Name = "checkForUpdateExtendedLinkLabel";
			checkForUpdateExtendedLinkLabel.Size = new Size(112, 16);
			checkForUpdateExtendedLinkLabel.TabIndex = 2;
			checkForUpdateExtendedLinkLabel.Text = "Check for update";
			checkForUpdateExtendedLinkLabel.Visible = false;
			checkForUpdateExtendedLinkLabel.LinkClicked += checkForUpdateExtendedLinkLabel_Click;
			//
			// websiteExtendedLinkLabel
			//
			websiteExtendedLinkLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			websiteExtendedLinkLabel.Location = new Point(186, 160);
			websiteExtendedLinkLabel.Name = "websiteExtendedLinkLabel";
			websiteExtendedLinkLabel.Size = new Size(342, 16);
			websiteExtendedLinkLabel.TabIndex = 8;
			websiteExtendedLinkLabel.Text = "http://www.vendor.example";
			websiteExtendedLinkLabel.LinkClicked += websiteExtendedLinkLabel_Click;
			//
			// emailExtendedLinkLabel
			//
			emailExtendedLinkLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			emailExtendedLinkLabel.Location = new Point(186, 144);
			emailExtendedLinkLabel.Name = "emailExtendedLinkLabel";
			emailExtendedLinkLabel.Size = new Size(342, 16);
			emailExtendedLinkLabel.TabIndex = 7;
			emailExtendedLinkLabel.Text = "support@vendor.example";
			emailExtendedLinkLabel.LinkClicked += emailExtendedLinkLabel_Click;
			//
			// AboutDialog
			//
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.White;
			CancelButton = okButton;
			ClientSize = new Size(536, 304);
			Controls.Add(activationCodeLabel2);
			Controls.Add(activationCodeLabel);
			Controls.Add(logoPictureBox);
			Controls.Add(activateButton);
			Controls.Add(checkForUpdateExtendedLinkLabel);
			Controls.Add(websiteExtendedLinkLabel);
			Controls.Add(emailExtendedLinkLabel);
			Controls.Add(techSupportLabel);
			Controls.Add(copyrightLabel);
			Controls.Add(productVersionLabel);
			Controls.Add(productNameLabel);
			Controls.Add(okButton);
			Controls.Add(transferActivationButton);
			Controls.Add(copyrightWarningLabel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AboutDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "[Product Name]";
			Load += AboutDialog_Load;
			((ISupportInitialize)logoPictureBox).EndInit();
			ResumeLayout(false);
		}
		#endregion
	}
}
