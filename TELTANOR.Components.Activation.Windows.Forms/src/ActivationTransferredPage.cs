/*
 * A wizard page shown once an activation transfer has finished: fixed labels report the transfer
 * and the product's return to trial mode, and one link opens the Client Services web page in the
 * default handler.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>
	/// Summary description for ActivationTransferredPage.
	/// </summary>
	internal class ActivationTransferredPage : ActivationWizardPage
	{
		#region Declarations
		private Container components;
		private Label activationTransferCompleteLabel;
		private Label transferredSuccessfullyLabel;
		private PictureBox pictureBox;
		/// <summary>
		/// Only "Client Services" is a link. LinkArea(55, 15) skips the 55 characters before it and
		/// covers its 15. Changing the label text means recomputing both numbers.
		/// </summary>
		private ExtendedLinkLabel clientServicesExtendedLinkLabel;
		private Label notActivatedLabel;
		#endregion

		#region Constructors
		public ActivationTransferredPage()
		{
			InitializeComponent();
		}
		#endregion

		/// <summary>
		/// The page holds a single link, so e is not consulted.
		/// </summary>
		private void clientServicesExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			// The target address is fixed here and is not read from the label text, so rewording
			// the label leaves the address unchanged.
			var url = "https://www.vendor.example/ClientServices";
			UIHelpers.OpenUrl(url);
		}

		#region Dispose method
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Lays out a 656 by 408 page whose only interactive control is the link label; its Link
		/// object is built separately and then added to the label's Links collection.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(ActivationTransferredPage));
			var clientServicesLink = new Link();
			activationTransferCompleteLabel = new Label();
			transferredSuccessfullyLabel = new Label();
			pictureBox = new PictureBox();
			clientServicesExtendedLinkLabel = new ExtendedLinkLabel();
			notActivatedLabel = new Label();
			((ISupportInitialize)pictureBox).BeginInit();
			SuspendLayout();
			//
			// activationTransferCompleteLabel
			//
			activationTransferCompleteLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			activationTransferCompleteLabel.Location = new Point(56, 16);
			activationTransferCompleteLabel.Name = "activationTransferCompleteLabel";
			activationTransferCompleteLabel.Size = new Size(184, 16);
			activationTransferCompleteLabel.TabIndex = 0;
			activationTransferCompleteLabel.Text = "Activation Transfer Complete";
			//
			// transferredSuccessfullyLabel
			//
			transferredSuccessfullyLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			transferredSuccessfullyLabel.Location = new Point(56, 40);
			transferredSuccessfullyLabel.Name = "transferredSuccessfullyLabel";
			transferredSuccessfullyLabel.Size = new Size(576, 16);
			transferredSuccessfullyLabel.TabIndex = 1;
			transferredSuccessfullyLabel.Text = "The license was transferred successfully and you have been sent a confirmation email.";
			//
			// pictureBox
			//
			pictureBox.Image = (Image)resources.GetObject("pictureBox.Image");
			pictureBox.Location = new Point(16, 16);
			pictureBox.Name = "pictureBox";
			pictureBox.Size = new Size(32, 24);
			pictureBox.TabIndex = 5;
			pictureBox.TabStop = false;
			//
			// clientServicesExtendedLinkLabel
			//
			clientServicesExtendedLinkLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			clientServicesLink.LinkArea = new LinkArea(55, 15);
			clientServicesExtendedLinkLabel.Links.Add(clientServicesLink);
			clientServicesExtendedLinkLabel.Location = new Point(56, 88);
			clientServicesExtendedLinkLabel.Name = "clientServicesExtendedLinkLabel";
			clientServicesExtendedLinkLabel.Size = new Size(574, 32);
			clientServicesExtendedLinkLabel.TabIndex = 3;
			clientServicesExtendedLinkLabel.Text = "To activate the license on another computer, log in to Client Services and generate a new activation code for this license.";
			clientServicesExtendedLinkLabel.LinkClicked += clientServicesExtendedLinkLabel_LinkClicked;
			//
			// notActivatedLabel
			//
			notActivatedLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			notActivatedLabel.Location = new Point(56, 64);
			notActivatedLabel.Name = "notActivatedLabel";
			notActivatedLabel.Size = new Size(576, 16);
			notActivatedLabel.TabIndex = 2;
			notActivatedLabel.Text = "This product has now been de-activated. When this application is restarted, it will return to trial mode.";
			//
			// ActivationTransferredPage
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			Controls.Add(clientServicesExtendedLinkLabel);
			Controls.Add(pictureBox);
			Controls.Add(notActivatedLabel);
			Controls.Add(transferredSuccessfullyLabel);
			Controls.Add(activationTransferCompleteLabel);
			Name = "ActivationTransferredPage";
			Size = new Size(656, 408);
			((ISupportInitialize)pictureBox).EndInit();
			ResumeLayout(false);
		}
		#endregion
	}
}
