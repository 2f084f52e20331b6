/*
 * Provides the wizard page where the user enters an online account email and password to move this
 * product's license to that account. ValidateCredentials first checks that both fields are filled
 * in. It then sends them to the activation product's TransferActivation method and turns the
 * result into either true or an explanatory message box. CompleteTransfer sends the same two
 * fields to CompleteActivationTransfer. Both service calls show a wait cursor, report WebException
 * and SoapException in a message box, return false on those exceptions, and restore the cursor in
 * a finally block.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
	/// <summary>Wizard page that transfers the product's activation to the user's online account.</summary>
	internal class TransferActivationPage : ActivationWizardPage
	{
		/// <summary>Required designer variable.</summary>
		private IContainer components;
        /// <summary>
        /// Only a sub-range of this label's text is clickable, set by a LinkArea in
        /// InitializeComponent; TabStop is false, so keyboard tabbing skips it.
        /// </summary>
        private ExtendedLinkLabel technicalSupportExtendedLinkLabel;
        /// <summary>
        /// Constructed with the components container and used in InitializeComponent to exclude
        /// three of the labels from automatic mnemonics through SetExcludeAutoMnemonics.
        /// </summary>
        private global::TELTANOR.Components.Windows.Forms.ControlMnemonicProvider controlMnemonicProvider;
        private Label emailAddressLabel;
        private Label passwordLabel;
        private Label emailLabel;
        /// <summary>
        /// Masked with the system password character and limited to 29 characters; its text is
        /// passed as entered to both service calls.
        /// </summary>
        private TextBox passwordTextBox;
        /// <summary>
        /// Its text is passed directly, without trimming, to both TransferActivation and
        /// CompleteActivationTransfer.
        /// </summary>
        private TextBox emailTextBox;
        private Label informationLabel;
        private Label transferActivationLabel;
        /// <summary>
        /// TabStop is false, so tabbing skips it; a click opens the password reset page through
        /// UIHelpers.OpenUrl.
        /// </summary>
        private ExtendedLinkLabel resetPasswordExtendedLinkLabel;
        /// <summary>
        /// Like the technical support link, only part of its text is a link, set by a LinkArea, and
        /// tabbing skips it.
        /// </summary>
        private ExtendedLinkLabel clientServicesExtendedLinkLabel;
        private Label informationLabel3;

		/// <summary>Constructor.</summary>
		public TransferActivationPage()
		{
			InitializeComponent();
		}

		/// <summary>Ensures that the initial focus is given to the email address text box.</summary>
        public void InitializePage()
		{
            // Makes the email box the page's active control, so typing starts there when the page
            // is shown.
            ActiveControl = emailTextBox;
		}

		/// <summary>Ensures that the required email address and password have been entered and transfers the activation.</summary>
		/// <returns>True if the information is valid, false otherwise.</returns>
		public bool ValidateCredentials()
		{
            // Only an empty string fails, so a value of spaces passes and is sent to the service.
            // Email is checked first, so when both boxes are empty only the email message appears
            // and focus goes to the email box.
            if (emailTextBox.Text.Length == 0)
			{
				string message = "You must enter the email address of your account used when " +
					"purchasing.";

				MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);

				emailTextBox.Focus();
				return false;
			}

            if (passwordTextBox.Text.Length == 0)
			{
				string message = "You must enter the password of your account used when " +
					"purchasing.";

				MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);

				passwordTextBox.Focus();
				return false;
			}

			// The wait cursor is set on the hosting form, and DoEvents lets it repaint before the
			// blocking service call below.
			ParentForm.Cursor = Cursors.WaitCursor;
			Application.DoEvents();

			try
			{
                // Each ActivationTransferResult value tested below has its own message; only
                // TransferSuccess returns true.
                ActivationTransferResult transferResult = ParentWizard.ActivationService.ActivationProduct.TransferActivation(
                    emailTextBox.Text, passwordTextBox.Text);

                if (transferResult == ActivationTransferResult.TransferSuccess)
				{
					return true;
				}
                else if (transferResult == ActivationTransferResult.SourceProductBlocked)
				{
					// The product's current activation code is appended after the instructions.
					string message = "The Email Address and Password entered are valid, but the " +
						"license being transferred is associated with a different account.\r\nPlease " +
						"login to http://www.contoso.example/ClientServices to verify the account " +
						"this license is associated with.\r\n\r\n" + "Activation code: " +
                        ParentWizard.ActivationService.ActivationProduct.ActivationCode;

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}
                else if (transferResult == ActivationTransferResult.CommunicationsError)
				{
					string message = "An error occurred while attempting to perform the transfer. " +
						"Please contact Contoso Ltd Technical Support for assistance.";

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}
                else if (transferResult == ActivationTransferResult.IncorrectLogin)
				{
					string message = "The Email Address or Password entered are incorrect. Please " +
						"use the Reset Password option if you cannot remember your login details.";

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}
                else if (transferResult == ActivationTransferResult.InvalidActivationCode)
				{
					string message = "The license you are attempting to transfer is not valid.\r\n" +
						"If you believe you are receiving this message in error, please contact " +
						"Contoso Ltd Technical Support for assistance." +
						"\r\n\r\nActivation code: " + ParentWizard.ActivationService.ActivationProduct.ActivationCode;

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}
                else if (transferResult == ActivationTransferResult.TransferTooRecent)
				{
					string message = "The license you are attempting to transfer has been recently " +
						"transferred. You must wait 24 hours before transferring the license again.";

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}

				// Every non-success result ends here with false, including any result value not
				// tested above, which shows no message.
				return false;
			}
			catch (WebException exception)
			{
				// The exception's own message is appended after the guidance text; exceptions of
				// other types are not caught and propagate to the caller.
				MessageBox.Show("An error occurred while communicating with the Activation web " +
                    "service.\r\nPlease ensure that this computer is connected to the " +
                    "internet.\r\n\r\n" + exception.Message, "Activate Product", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}
			catch (SoapException exception)
			{
				MessageBox.Show("An error occurred while communicating with the Activation web " +
                    "service.\r\nPlease contact Contoso Ltd at " +
                    "support@contoso.example.\r\n\r\n" + exception.Message, 
                    "Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}
			finally
			{
				// Runs on every exit, including exceptions that are not caught, so the form does
				// not stay on the wait cursor.
				ParentForm.Cursor = Cursors.Default;
				Application.DoEvents();
			}
		}

		/// <summary>Completes the activation transfer.</summary>
		/// <returns>True if the transfer was completed successfully, false otherwise.</returns>
		public bool CompleteTransfer()
		{
			// Same cursor handling as ValidateCredentials: the wait cursor is set now and restored
			// in the finally block.
			ParentForm.Cursor = Cursors.WaitCursor;
			Application.DoEvents();

			try
			{
                // Sends the email and password currently in the boxes, so any edit made after
                // ValidateCredentials changes what is sent here.
                bool activationSucceeded = ParentWizard.ActivationService.ActivationProduct.CompleteActivationTransfer(
                    emailTextBox.Text, passwordTextBox.Text);

				// A false result shows a message and is then returned unchanged to the caller.
				if (activationSucceeded == false)
				{
					string message = "The license transfer could not be completed successfully. " +
						"Please contact Contoso Ltd at " +
						"support@contoso.example.";

					MessageBox.Show(message, "Transfer Activation", MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}

				return activationSucceeded;
			}
			catch (WebException exception)
			{
				MessageBox.Show("An error occurred while communicating with the Activation web " +
                    "service.\r\nPlease ensure that this computer is connected to the " +
                    "internet.\r\n\r\n" + exception.Message, "Activate Product", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}
			catch (SoapException exception)
			{
				MessageBox.Show("An error occurred while communicating with the Activation web " +
                    "service.\r\nPlease contact Contoso Ltd at " +
                    "support@contoso.example.\r\n\r\n" + exception.Message, 
                    "Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}
			finally
			{
				ParentForm.Cursor = Cursors.Default;
				Application.DoEvents();
			}
		}

		/// <summary>Occurs when the link is pressed to go to client services.</summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
        private void clientServicesExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
			string url = "https://www.contoso.example/ClientServices";
			UIHelpers.OpenUrl(url);
        }

		/// <summary>Occurs when the forgot password link is pressed.</summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
        private void resetPasswordExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
			string url = "https://www.contoso.example/ResetPassword.aspx";
			UIHelpers.OpenUrl(url);
        }

		/// <summary>Occurs when the link is pressed to go to technical support.</summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
        private void technicalSupportExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
			string url = "http://www.contoso.example/Support";
			UIHelpers.OpenUrl(url);
        }
        
        /// <summary><see cref="M:System.Windows.Forms.UserControl.Dispose(System.Boolean)" /></summary>
        protected override void Dispose(bool disposing)
        {
            // components was passed to the mnemonic provider's constructor and is disposed only
            // when disposing is true; base.Dispose runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code
        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TELTANOR.Components.Windows.Forms.Link link1 = new TELTANOR.Components.Windows.Forms.Link();
            TELTANOR.Components.Windows.Forms.Link link2 = new TELTANOR.Components.Windows.Forms.Link();
            this.technicalSupportExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            this.emailAddressLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.informationLabel = new System.Windows.Forms.Label();
            this.transferActivationLabel = new System.Windows.Forms.Label();
            this.controlMnemonicProvider = new TELTANOR.Components.Windows.Forms.ControlMnemonicProvider(this.components);
            this.resetPasswordExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            this.clientServicesExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            this.informationLabel3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.controlMnemonicProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // technicalSupportExtendedLinkLabel
            // 
            this.technicalSupportExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            link1.LinkArea = new System.Windows.Forms.LinkArea(8, 17);
            this.technicalSupportExtendedLinkLabel.Links.Add(link1);
            this.technicalSupportExtendedLinkLabel.Location = new System.Drawing.Point(15, 250);
            this.technicalSupportExtendedLinkLabel.Name = "technicalSupportExtendedLinkLabel";
            this.technicalSupportExtendedLinkLabel.Size = new System.Drawing.Size(616, 14);
            this.technicalSupportExtendedLinkLabel.TabIndex = 11;
            this.technicalSupportExtendedLinkLabel.TabStop = false;
            this.technicalSupportExtendedLinkLabel.Text = "Contact Technical Support if you experience any difficulties transferring the license.";
            this.technicalSupportExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.technicalSupportExtendedLinkLabel_LinkClicked);
            // 
            // emailAddressLabel
            // 
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.emailAddressLabel, true);
            this.emailAddressLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailAddressLabel.Location = new System.Drawing.Point(14, 224);
            this.emailAddressLabel.Name = "emailAddressLabel";
            this.emailAddressLabel.Size = new System.Drawing.Size(616, 14);
            this.emailAddressLabel.TabIndex = 10;
            this.emailAddressLabel.Text = "The email address and password are the same as those used when initially purchasi" +
                "ng the license.";
            // 
            // passwordLabel
            // 
            this.passwordLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.Location = new System.Drawing.Point(16, 170);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(100, 16);
            this.passwordLabel.TabIndex = 7;
            this.passwordLabel.Text = "Password:";
            // 
            // emailLabel
            // 
            this.emailLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailLabel.Location = new System.Drawing.Point(16, 147);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(100, 16);
            this.emailLabel.TabIndex = 5;
            this.emailLabel.Text = "Email Address:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordTextBox.Location = new System.Drawing.Point(120, 168);
            this.passwordTextBox.MaxLength = 29;
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(232, 22);
            this.passwordTextBox.TabIndex = 8;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // emailTextBox
            // 
            this.emailTextBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailTextBox.Location = new System.Drawing.Point(120, 144);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(232, 22);
            this.emailTextBox.TabIndex = 6;
            // 
            // informationLabel
            // 
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.informationLabel, true);
            this.informationLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.informationLabel.Location = new System.Drawing.Point(14, 42);
            this.informationLabel.Name = "informationLabel";
            this.informationLabel.Size = new System.Drawing.Size(616, 32);
            this.informationLabel.TabIndex = 1;
            this.informationLabel.Text = "Transfer Activation allows you to move the license a different computer. If the t" +
                "ransfer is successful, the product will be immediately deactivated and will reve" +
                "rt to trial mode.";
            // 
            // transferActivationLabel
            // 
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.transferActivationLabel, true);
            this.transferActivationLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.transferActivationLabel.Location = new System.Drawing.Point(14, 17);
            this.transferActivationLabel.Name = "transferActivationLabel";
            this.transferActivationLabel.Size = new System.Drawing.Size(128, 16);
            this.transferActivationLabel.TabIndex = 0;
            this.transferActivationLabel.Text = "Transfer Activation";
            // 
            // resetPasswordExtendedLinkLabel
            // 
            this.resetPasswordExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.resetPasswordExtendedLinkLabel.Location = new System.Drawing.Point(15, 196);
            this.resetPasswordExtendedLinkLabel.Name = "resetPasswordExtendedLinkLabel";
            this.resetPasswordExtendedLinkLabel.Size = new System.Drawing.Size(89, 16);
            this.resetPasswordExtendedLinkLabel.TabIndex = 9;
            this.resetPasswordExtendedLinkLabel.TabStop = false;
            this.resetPasswordExtendedLinkLabel.Text = "Reset Password";
            this.resetPasswordExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.resetPasswordExtendedLinkLabel_LinkClicked);
            // 
            // clientServicesExtendedLinkLabel
            // 
            this.clientServicesExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            link2.LinkArea = new System.Windows.Forms.LinkArea(103, 15);
            this.clientServicesExtendedLinkLabel.Links.Add(link2);
            this.clientServicesExtendedLinkLabel.Location = new System.Drawing.Point(15, 78);
            this.clientServicesExtendedLinkLabel.Name = "clientServicesExtendedLinkLabel";
            this.clientServicesExtendedLinkLabel.Size = new System.Drawing.Size(614, 32);
            this.clientServicesExtendedLinkLabel.TabIndex = 3;
            this.clientServicesExtendedLinkLabel.TabStop = false;
            this.clientServicesExtendedLinkLabel.Text = "Once the transfer is complete, you will be sent a confirmation email and you will" +
                " be able to log in to Client Services and generate a new activation code for th" +
                "is license.";
            this.clientServicesExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.clientServicesExtendedLinkLabel_LinkClicked);
            // 
            // informationLabel3
            // 
            this.informationLabel3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.informationLabel3.Location = new System.Drawing.Point(14, 120);
            this.informationLabel3.Name = "informationLabel3";
            this.informationLabel3.Size = new System.Drawing.Size(616, 14);
            this.informationLabel3.TabIndex = 4;
            this.informationLabel3.Text = "Enter the details of your online account to which the replacement license will be" +
                " issued.";
            // 
            // TransferActivationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.clientServicesExtendedLinkLabel);
            this.Controls.Add(this.resetPasswordExtendedLinkLabel);
            this.Controls.Add(this.technicalSupportExtendedLinkLabel);
            this.Controls.Add(this.informationLabel3);
            this.Controls.Add(this.emailAddressLabel);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.emailTextBox);
            this.Controls.Add(this.informationLabel);
            this.Controls.Add(this.transferActivationLabel);
            this.Name = "TransferActivationPage";
            this.Size = new System.Drawing.Size(656, 408);
            ((System.ComponentModel.ISupportInitialize)(this.controlMnemonicProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
