using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using TELTANOR.ExchangeCustomSender.OutlookAddIn.Configuration;
using TELTANOR.ExchangeCustomSender.OutlookAddIn.Properties;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// Options dialog
	/// </summary>
	public partial class OptionsForm : TELTANOR.Components.Windows.Forms.Windows8Form
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="TELTANOR.ExchangeCustomSender.OutlookAddIn.OptionsForm"/> class.
		/// </summary>
		public OptionsForm()
		{
			InitializeComponent();
		}

		NameSpace session;
		
		/// <summary>
		/// Gets or sets the Outlook session
		/// </summary>
		/// <value>The Outlook session.</value>
		public NameSpace Session
		{
			get { return this.session; }
			set { this.session = value; }
		}

		System.Collections.ObjectModel.Collection<string> signatures;

		/// <summary>
		/// Gets or sets the Outlook signatures
		/// </summary>
		/// <value>The Outlook signatures.</value>
		public System.Collections.ObjectModel.Collection<string> Signatures
		{
			get { return this.signatures; }
			set { this.signatures = value; }
		}

		SmtpAddressList smtpAddresses;

		/// <summary>
		/// Gets the SMTP addresses.
		/// </summary>
		/// <value>The SMTP addresses.</value>
		SmtpAddressList SmtpAddresses
		{
			get
			{
				// The addresses are resolved once per form, so Session must be set before Load.
				if (this.smtpAddresses == null)
				{
					OutlookAddressResolver resolver = new OutlookAddressResolver(this.session.CurrentUser);
					this.smtpAddresses = resolver.GetSmtpAddresses();
				}
				return this.smtpAddresses;
			}
		}

		/// <summary>
		/// Handles the Load event of the OptionsForm control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OptionsForm_Load(object sender, EventArgs e)
		{
			foreach (string address in SmtpAddresses)
			{
				this.defaultFromAddressComboBox.Items.Add(address);
				signaturesAddressComboBox.Items.Add(address);
			}

			// Signatures must be set before Load.
			foreach (string signature in this.signatures)
				signatureComboBox.Items.Add(signature);

			// If the saved address is no longer in the list, nothing is selected and OK stores
			// null.
			if (!string.IsNullOrEmpty(Settings.Default.DefaultFromAddress))
				defaultFromAddressComboBox.SelectedItem = Settings.Default.DefaultFromAddress;
			else if (defaultFromAddressComboBox.Items.Count > 0)
				defaultFromAddressComboBox.SelectedIndex = 0;

			if (Settings.Default.FromAddressSettings == null)
				Settings.Default.FromAddressSettings = new FromAddressSettingsCollection();
			// Handlers edit this clone directly, so Cancel discards signature changes. It must be
			// assigned before the SelectedIndex below, whose change event reads it.
			this.fromAddressSettings = Settings.Default.FromAddressSettings.Clone();

			if (signaturesAddressComboBox.Items.Count > 0)
				signaturesAddressComboBox.SelectedIndex = 0;
			else
			{
				signatureLabel.Visible = false;
				signatureComboBox.Visible = false;
				noSignaturesFoundTipLabel.Visible = true;
			}

			promptMeetingInvitationsCheckBox.Checked = Settings.Default.WarnWhenSendingMeetingResponses;

			// Logging counts as enabled only when a non-empty path is saved. An empty path saved
			// with the box checked loads as disabled next time.
			enableLoggingCheckBox.Checked = !string.IsNullOrEmpty(Settings.Default.LogFile);
			logFileTextBox.Text = Settings.Default.LogFile;
		}

		/// <summary>
		/// Handles the Click event of the okButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void okButton_Click(object sender, EventArgs e)
		{
			if (this.defaultFromAddressComboBox.SelectedIndex >= 0)
				Settings.Default.DefaultFromAddress = (string) this.defaultFromAddressComboBox.SelectedItem;
			else
				Settings.Default.DefaultFromAddress = null;

			Settings.Default.FromAddressSettings = this.fromAddressSettings;

			Settings.Default.WarnWhenSendingMeetingResponses = promptMeetingInvitationsCheckBox.Checked;

			if (enableLoggingCheckBox.Checked)
				Settings.Default.LogFile = logFileTextBox.Text;
			else
				Settings.Default.LogFile = null;

			// fix for issue with .NET 3.5 SP1 when using a user.config file as settings file
			// http://msdn.microsoft.com/en-us/library/system.configuration.userscopedsettingattribute.aspx
			LocalFileSettingsProvider provider = Settings.Default.Providers["LocalFileSettingsProvider"] as LocalFileSettingsProvider;
			if (provider != null)
			{
				// The provider's private field is read by reflection; if it is absent in the
				// running framework, GetField returns null and this cleanup is skipped.
				FieldInfo prevLocalConfigFileName = typeof(LocalFileSettingsProvider).GetField("_prevLocalConfigFileName", BindingFlags.NonPublic | BindingFlags.Instance);
				if (prevLocalConfigFileName != null)
				{
					string fileName = (string)prevLocalConfigFileName.GetValue(provider);
					if (!string.IsNullOrEmpty(fileName))
					{
						try
						{
							System.IO.FileInfo file = new System.IO.FileInfo(fileName);
							System.IO.File.Delete(fileName);

							// delete the directory too if it is empty
							System.IO.Directory.Delete(file.DirectoryName);
						}
						catch (System.IO.IOException) { }
						catch (UnauthorizedAccessException) { }
						catch (NotSupportedException) { }
					}
				}
			}
									
			// The previous local config file is removed before Save writes the settings.
			Settings.Default.Save();

			Settings.Default.FromAddressSettings = this.fromAddressSettings;

			// The OK button has no DialogResult set, unlike Cancel, so it is set here.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		FromAddressSettingsCollection fromAddressSettings;

		/// <summary>
		/// Handles the SelectedIndexChanged event of the signaturesAddressComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void signaturesAddressComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string selectedFromAddress = (string)signaturesAddressComboBox.SelectedItem;
			FromAddressSettings settings = fromAddressSettings.FirstOrDefault(
				s => s.FromAddress == selectedFromAddress);
			if (settings != null)
			{
				if (settings.DefaultSignature != null)
				{
					// FindStringExact gives -1 when the stored signature no longer exists. The
					// stale name is then cleared from the working copy. The index is set before
					// Checked, so checking the box keeps this choice.
					signatureComboBox.SelectedIndex = signatureComboBox.FindStringExact(settings.DefaultSignature);
					if (signatureComboBox.SelectedIndex >= 0)
						associateSignatureCheckBox.Checked = true;
					else
					{
						associateSignatureCheckBox.Checked = false;
						settings.DefaultSignature = null;
					}
				}
				else
					associateSignatureCheckBox.Checked = false;
			}
			else
				associateSignatureCheckBox.Checked = false;
		}

		/// <summary>
		/// Handles the CheckedChanged event of the associateSignatureCheckBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void associateSignatureCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			signatureLabel.Enabled = associateSignatureCheckBox.Checked;
			signatureComboBox.Enabled = associateSignatureCheckBox.Checked;

			if (associateSignatureCheckBox.Checked)
			{
				string selectedFromAddress = (string)signaturesAddressComboBox.SelectedItem;
				FromAddressSettings settings = fromAddressSettings.FirstOrDefault(
					s => s.FromAddress == selectedFromAddress);
				
				// An entry is created only when association is turned on, so addresses never
				// associated have no entry.
				if (settings == null)
				{
					settings = new FromAddressSettings();
					settings.FromAddress = selectedFromAddress;
					fromAddressSettings.Add(settings);
				}

				// The entry must exist before this index change, because the signature handler
				// only writes into an existing entry.
				if (this.signatureComboBox.SelectedIndex == -1 && this.signatureComboBox.Items.Count > 0)
				{
					this.signatureComboBox.SelectedIndex = 0;
				}
				
			}
			else
			{
				// Clearing the selection makes the signature handler set DefaultSignature to null.
				// The entry itself stays in the collection.
				signatureComboBox.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the signatureComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void signatureComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string selectedFromAddress = (string)signaturesAddressComboBox.SelectedItem;
			FromAddressSettings settings = fromAddressSettings.FirstOrDefault(
				s => s.FromAddress == selectedFromAddress);

			if (settings != null)
			{
				// Addresses without an entry are ignored, so a choice sticks only after the check
				// box has created the entry.
				if (this.signatureComboBox.SelectedIndex >= 0)
					settings.DefaultSignature = (string)this.signatureComboBox.SelectedItem;
				else
					settings.DefaultSignature = null;
			}
		}

		private void enableLoggingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			logFileLabel.Enabled = enableLoggingCheckBox.Checked;
			logFileTextBox.Enabled = enableLoggingCheckBox.Checked;
			browseButton.Enabled = enableLoggingCheckBox.Checked;
		}

		private void browseButton_Click(object sender, EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Log Files (*.log)|*.log";
			dialog.OverwritePrompt = true;
			// This lets the user name a new log file, while OverwritePrompt asks before reusing an
			// existing one.
			dialog.CheckFileExists = false;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				logFileTextBox.Text = dialog.FileName;
			}
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			TELTANOR.Components.Windows.Forms.ExternalUIHelpers.LaunchBrowser("http://www.vendor.example/Products/ExchangeCustomSender.aspx");
		}

		private void aboutButton_Click(object sender, EventArgs e)
		{
			TELTANOR.Components.Activation.Windows.Forms.AboutDialog dialog = new TELTANOR.Components.Activation.Windows.Forms.AboutDialog(null);
			dialog.ShowCheckForUpdate = true;
			dialog.ShowDialog();
		}

		/// <summary>
		/// Raises the Closed event and releases the Outlook session.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnClosed(EventArgs e)
		{
			this.session = null;
			base.OnClosed(e);
		}
	}
}
