/*
 * Shows the license state in a read-only box and offers activation, transfer and an about dialog.
 * On load the activation service is initialized, then RefreshActivationCode reads the product
 * state. After a wizard action succeeds and the state has actually changed, it is read again. The
 * wizard lives as long as the form and is disposed with it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTANOR.Components.Activation.Windows.Forms;
using TELTANOR.Components.Windows.Forms;

namespace TELTANOR.OutlookClickToDial.CiscoXmlAuthenticate.LicenseManager
{
	public class MainForm : Windows8Form
	{
		private IContainer components;
		private Button activateServerLicenseButton;
		private Label activationCodeLabel;
		private TextBox activationCodeTextBox;
		private Button transferServerLicenseButton;
		private Button aboutButton;

		private readonly ActivationWizard activationWizard = new ActivationWizard();

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Activated shows the stored code on a control-colored background. Otherwise the trial
		/// days pick the text: 5 gives yellow "TRIAL - 5 DAYS REMAINING", and 0 or less gives
		/// salmon "TRIAL EXPIRED". The activate and transfer buttons are always set opposite to
		/// each other.
		/// </summary>
		private void RefreshActivationCode()
		{
			if ( activationWizard.ActivationService.ActivationProduct.IsActivated )
			{
			 	activationCodeTextBox.Text = activationWizard.ActivationService.ActivationProduct.ActivationCode;
				activationCodeTextBox.BackColor = SystemColors.Control;
				activateServerLicenseButton.Enabled = false;
				transferServerLicenseButton.Enabled = true;
			}
			else
			{
				if ( activationWizard.ActivationService.ActivationProduct.DaysRemaining > 0 )
				{
					activationCodeTextBox.Text = string.Format( "TRIAL - {0} DAYS REMAINING", activationWizard.ActivationService.ActivationProduct.DaysRemaining );
					activationCodeTextBox.BackColor = Color.Yellow;
				}
				else
				{
					activationCodeTextBox.Text = "TRIAL EXPIRED";
					activationCodeTextBox.BackColor = Color.Salmon;
				}
				activateServerLicenseButton.Enabled = true;
				transferServerLicenseButton.Enabled = false;
			}
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// Must come before the refresh, which reads the product state.
			activationWizard.ActivationService.Initialize();
			RefreshActivationCode();
		}

		private void activateServerLicenseButton_Click(object sender, EventArgs e)
		{
			if ( activationWizard.ShowEnterActivationCode() && activationWizard.ActivationService.ActivationProduct.IsActivated )
			{
				RefreshActivationCode();
			}
		}

		private void transferServerLicenseButton_Click(object sender, EventArgs e)
		{
			if ( activationWizard.ShowTransferActivation() && !activationWizard.ActivationService.ActivationProduct.IsActivated )
			{
				RefreshActivationCode();
			}
		}

		private void aboutButton_Click(object sender, EventArgs e)
		{
			AboutDialog dialog = new AboutDialog( null );
			dialog.ShowCheckForUpdate = true;
			dialog.ShowDialog();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			// The wizard is disposed even when disposing is false.
			activationWizard.Dispose();

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			this.activateServerLicenseButton = new System.Windows.Forms.Button();
			this.activationCodeLabel = new System.Windows.Forms.Label();
			this.activationCodeTextBox = new System.Windows.Forms.TextBox();
			this.transferServerLicenseButton = new System.Windows.Forms.Button();
			this.aboutButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// activateServerLicenseButton
			// 
			this.activateServerLicenseButton.Location = new System.Drawing.Point(408, 16);
			this.activateServerLicenseButton.Name = "activateServerLicenseButton";
			this.activateServerLicenseButton.Size = new System.Drawing.Size(75, 23);
			this.activateServerLicenseButton.TabIndex = 3;
			this.activateServerLicenseButton.Text = "Activate...";
			this.activateServerLicenseButton.UseVisualStyleBackColor = true;
			this.activateServerLicenseButton.Click += new System.EventHandler(this.activateServerLicenseButton_Click);
			// 
			// activationCodeLabel
			// 
			this.activationCodeLabel.AutoSize = true;
			this.activationCodeLabel.Location = new System.Drawing.Point(8, 19);
			this.activationCodeLabel.Name = "activationCodeLabel";
			this.activationCodeLabel.Size = new System.Drawing.Size(91, 13);
			this.activationCodeLabel.TabIndex = 1;
			this.activationCodeLabel.Text = "Activation Code:";
			// 
			// activationCodeTextBox
			// 
			this.activationCodeTextBox.Location = new System.Drawing.Point(104, 16);
			this.activationCodeTextBox.Name = "activationCodeTextBox";
			this.activationCodeTextBox.ReadOnly = true;
			this.activationCodeTextBox.Size = new System.Drawing.Size(296, 22);
			this.activationCodeTextBox.TabIndex = 2;
			// 
			// transferServerLicenseButton
			// 
			this.transferServerLicenseButton.Enabled = false;
			this.transferServerLicenseButton.Location = new System.Drawing.Point(488, 16);
			this.transferServerLicenseButton.Name = "transferServerLicenseButton";
			this.transferServerLicenseButton.Size = new System.Drawing.Size(75, 23);
			this.transferServerLicenseButton.TabIndex = 4;
			this.transferServerLicenseButton.Text = "Transfer...";
			this.transferServerLicenseButton.UseVisualStyleBackColor = true;
			this.transferServerLicenseButton.Click += new System.EventHandler(this.transferServerLicenseButton_Click);
			// 
			// aboutButton
			// 
			this.aboutButton.Location = new System.Drawing.Point(568, 16);
			this.aboutButton.Name = "aboutButton";
			this.aboutButton.Size = new System.Drawing.Size(75, 23);
			this.aboutButton.TabIndex = 9;
			this.aboutButton.Text = "About";
			this.aboutButton.UseVisualStyleBackColor = true;
			this.aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(664, 48);
			this.Controls.Add(this.activationCodeLabel);
			this.Controls.Add(this.activationCodeTextBox);
			this.Controls.Add(this.aboutButton);
			this.Controls.Add(this.transferServerLicenseButton);
			this.Controls.Add(this.activateServerLicenseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cisco XML Authentication Service License Manager";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
