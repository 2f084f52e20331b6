/*
 * Fills the controls from the stored settings when the form loads, checks and writes them back
 * when OK is clicked, and lets the user test phone and CME connections and the dialing rules
 * before saving. The form and the rest of the app share state only through AppSettings.Current:
 * OptionsForm_Load refreshes it and reads it, and okButton_Click assigns every field and then
 * calls SaveChanges. The two connection radio buttons decide which group of fields is enabled,
 * through EnableDisablePhoneIdentifiers. The home area code list is edited in place with the Add
 * and Remove buttons and is read back when the form saves or tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TELTANOR.Components;
using TELTANOR.Components.Activation.Windows.Forms;
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.Windows.Forms
{
	public partial class OptionsForm : Form
	{
		/// <summary>
		/// InitializeComponent only builds the controls and wires their events; no setting is read
		/// until the Load event runs OptionsForm_Load.
		/// </summary>
		public OptionsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The two radio buttons share a group box, so only one is checked, and this turns on
		/// either the direct-host fields or the MAC/CME fields, never both. Both CheckedChanged
		/// handlers call it, so one switch runs it twice; it only sets Enabled from current state,
		/// so running it again changes nothing.
		/// </summary>
		private void EnableDisablePhoneIdentifiers()
		{
			bool connectDirectly = connectDirectlyToIPPhoneRadioButton.Checked;
			ipPhoneHostnameLabel.Enabled = connectDirectly;
			ipPhoneHostnameTextBox.Enabled = connectDirectly;
			testIPPhoneConnectionButton.Enabled = connectDirectly;

			bool lookupIPAddress = lookupIPAddressRadioButton.Checked;
			ipPhoneMacAddressLabel.Enabled = lookupIPAddress;
			ipPhoneMacAddressTextBox.Enabled = lookupIPAddress;
			cmeHostnameLabel.Enabled = lookupIPAddress;
			cmeHostnameTextBox.Enabled = lookupIPAddress;
			cmeXmlUsernameLabel.Enabled = lookupIPAddress;
			cmeXmlUsernameTextBox.Enabled = lookupIPAddress;
			cmeXmlPasswordLabel.Enabled = lookupIPAddress;
			cmeXmlPasswordTextBox.Enabled = lookupIPAddress;
			testCmeConnectionButton.Enabled = lookupIPAddress;
		}

	    /// <summary>
	    /// With nothing selected SelectedIndex is -1 and this does nothing. The selected code is
	    /// copied back into homeAreaCodeNumberBox before RemoveAt, so the user can edit it and add
	    /// it again; it must be read first because the selection moves once the item is removed.
	    /// </summary>
	    private void RemoveHomeAreaCode()
	    {
	        if (homeAreaCodesListBox.SelectedIndex >= 0)
	        {
	            string homeAreaCode = homeAreaCodesListBox.SelectedItem.ToString();
                homeAreaCodeNumberBox.Text = homeAreaCode;
	            homeAreaCodesListBox.Items.RemoveAt(homeAreaCodesListBox.SelectedIndex);
	        }
	    }

	    private void OptionsForm_Load(object sender, EventArgs e)
		{

            // The settings are refreshed before any control is filled, so every value below comes
            // from the refreshed AppSettings.Current.
            AppSettings.RefreshSettings();

            //Load Phone
            ipPhoneUsernameTextBox.Text = AppSettings.Current.IPPhoneUsername;
            ipPhonePasswordTextBox.Text = AppSettings.Current.IPPhonePassword;
            // Setting Checked raises CheckedChanged, which runs EnableDisablePhoneIdentifiers, so
            // the enabled fields follow the loaded connection mode.
            connectDirectlyToIPPhoneRadioButton.Checked = AppSettings.Current.ConnectDirectlyToIPPhone;
            lookupIPAddressRadioButton.Checked = !AppSettings.Current.ConnectDirectlyToIPPhone;

            //Load Phone Connections Settings
            ipPhoneHostnameTextBox.Text = AppSettings.Current.IPPhoneHostname;
            ipPhoneMacAddressTextBox.Text = AppSettings.Current.IPPhoneMacAddress;
            cmeHostnameTextBox.Text = AppSettings.Current.CmeHostname;
            cmeXmlUsernameTextBox.Text = AppSettings.Current.CmeXmlUsername;
            cmeXmlPasswordTextBox.Text = AppSettings.Current.CmeXmlPassword;

            //Load Dialing
            outboundDialPrefixNumberBox.Text = AppSettings.Current.OutboundDialPrefix;
            internationalDialPrefixNumberBox.Text = AppSettings.Current.InternationalDialPrefix;
            homeCountryCodeNumberBox.Text = AppSettings.Current.HomeCountryCode;
            trunkPrefixNumberBox.Text = AppSettings.Current.TrunkPrefix;
		    nationalSpecialNumberPrefixTextBox.Text = AppSettings.Current.NationalSpecialNumberPrefix;
            enableE164CheckBox.Checked = AppSettings.Current.EnableE164Dialing;
            prependHomeCountryCodeCheckBox.Checked = AppSettings.Current.PrependHomeCountryCode;
            prependHomeAreaCodeCheckBox.Checked = AppSettings.Current.PrependHomeAreaCode;
		    if (AppSettings.Current.HomeAreaCode != null)
		    {
		        // The list box items are strings; okButton_Click and testButton_Click cast them
		        // back with Cast<string>.
		        homeAreaCodesListBox.Items.AddRange(AppSettings.Current.HomeAreaCodes);
		    }
            // Checking lineCheckBox raises its CheckedChanged event, which enables
            // lineNumericUpDown. The stored line must fall within the designer's 1 to 32 range,
            // because NumericUpDown.Value throws ArgumentOutOfRangeException for any value outside
            // Minimum and Maximum.
            if (AppSettings.Current.Line.HasValue)
            {
                lineCheckBox.Checked = true;
                lineNumericUpDown.Value = AppSettings.Current.Line.Value;
            }
            else
            {
                lineCheckBox.Checked = false;
            }

            // Protocol Handlers
            var protocols = Enum.GetValues(typeof(TelephoneApp))
                .Cast<Enum>()
                .Select((value) => new { Description = (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()),
                    typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute)?.Description ?? value.ToString(), Value = value })
                .OrderBy((Item) => Item.Value)
                .ToList();

            // The protocols list pairs each TelephoneApp value with the text of its Description
            // attribute, or with the enum name when it has none, ordered by value. Each combo box
            // gets its own BindingContext because both bind to the same list; with the shared form
            // context they would share one position, and picking in one box would change the
            // other.
            calltoProtocolComboBox.BindingContext = new BindingContext();
            calltoProtocolComboBox.DisplayMember = "Description";
            calltoProtocolComboBox.ValueMember = "Value";
            // DisplayMember and ValueMember are set before DataSource, so the binding shows
            // Description and returns Value from the start.
            calltoProtocolComboBox.DataSource = protocols;

            telProtocolComboBox.BindingContext = new BindingContext();
            telProtocolComboBox.DisplayMember = "Description";
            telProtocolComboBox.ValueMember = "Value";
            telProtocolComboBox.DataSource = protocols;

            // This runs only after both lists are bound, because SelectedValue can only find a
            // matching item once DataSource is set.
            calltoProtocolComboBox.SelectedValue = AppSettings.Current.CallToProtocolHandler;
            telProtocolComboBox.SelectedValue = AppSettings.Current.TelProtocolHandler;

            automaticallyLaunchCheckBox.Checked = AppSettings.Current.AutomaticallyLaunch;

		}

		private void connectDirectlyToIPPhoneRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			EnableDisablePhoneIdentifiers();
		}

		private void lookupIPAddressRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			EnableDisablePhoneIdentifiers();
		}

		/// <summary>
		/// The checks run in order, and the first empty required field shows a warning, takes focus
		/// and returns, leaving the dialog open with nothing saved. Only the fields of the chosen
		/// connection mode are required. Every field, including those of the inactive mode, is
		/// still written below.
		/// </summary>
		private void okButton_Click( object sender, EventArgs e )
		{

            if (ipPhoneUsernameTextBox.Text.Length == 0)
            {
                MessageBox.Show("The IP Phone Username cannot be empty.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ipPhoneUsernameTextBox.Focus();
                return;
            }

            if (ipPhonePasswordTextBox.Text.Length == 0)
            {
                MessageBox.Show("The IP Phone Password cannot be empty.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ipPhonePasswordTextBox.Focus();
                return;
            }

            if (connectDirectlyToIPPhoneRadioButton.Checked)
            {
                if (ipPhoneHostnameTextBox.Text.Length == 0)
                {
                    MessageBox.Show("The IP Phone Hostname / IP Address cannot be empty if using a direct connection to the phone.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ipPhoneHostnameTextBox.Focus();
                    return;
                }
            }
            else if (lookupIPAddressRadioButton.Checked)
            {

                if (ipPhoneMacAddressTextBox.Text.Length == 0)
                {
                    MessageBox.Show("The IP Phone MAC Address cannot be empty if using CME MAC address lookup.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ipPhoneMacAddressTextBox.Focus();
                    return;
                }

                if (cmeHostnameTextBox.Text.Length == 0)
                {
                    MessageBox.Show("The CME Hostname / IP Address cannot be empty if using CME MAC address lookup.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmeHostnameTextBox.Focus();
                    return;
                }

                if (cmeXmlUsernameTextBox.Text.Length == 0)
                {
                    MessageBox.Show("The CME XML Username cannot be empty if using CME MAC address lookup.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmeXmlUsernameTextBox.Focus();
                    return;
                }

                if (cmeXmlPasswordTextBox.Text.Length == 0)
                {
                    MessageBox.Show("The CME XML Password cannot be empty if using CME MAC address lookup.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmeXmlPasswordTextBox.Focus();
                    return;
                }

            }

            // AppSettings.Current is changed only here, after all checks pass; Cancel closes
            // through the designer's DialogResult.Cancel and never reaches these assignments.
            AppSettings.Current.IPPhoneUsername = ipPhoneUsernameTextBox.Text;
            AppSettings.Current.IPPhonePassword = ipPhonePasswordTextBox.Text;
            AppSettings.Current.ConnectDirectlyToIPPhone = connectDirectlyToIPPhoneRadioButton.Checked;
            AppSettings.Current.IPPhoneHostname = ipPhoneHostnameTextBox.Text;
            AppSettings.Current.IPPhoneMacAddress = ipPhoneMacAddressTextBox.Text;
            AppSettings.Current.CmeHostname = cmeHostnameTextBox.Text;
            AppSettings.Current.CmeXmlUsername = cmeXmlUsernameTextBox.Text;
            AppSettings.Current.CmeXmlPassword = cmeXmlPasswordTextBox.Text;
            AppSettings.Current.OutboundDialPrefix = outboundDialPrefixNumberBox.Text;
            AppSettings.Current.InternationalDialPrefix = internationalDialPrefixNumberBox.Text;
            AppSettings.Current.HomeCountryCode = homeCountryCodeNumberBox.Text;
            AppSettings.Current.TrunkPrefix = trunkPrefixNumberBox.Text;
            AppSettings.Current.NationalSpecialNumberPrefix = nationalSpecialNumberPrefixTextBox.Text;
            AppSettings.Current.EnableE164Dialing = enableE164CheckBox.Checked;
            AppSettings.Current.PrependHomeCountryCode = prependHomeCountryCodeCheckBox.Checked;
            AppSettings.Current.PrependHomeAreaCode = prependHomeAreaCodeCheckBox.Checked;
            // The list keeps display order, and that order is what gets saved.
            AppSettings.Current.HomeAreaCodes = homeAreaCodesListBox.Items.Cast<string>().ToArray();
            if (lineCheckBox.Checked)
            {
                // The up-down has no decimal places and a range of 1 to 32, so the conversion
                // gives a whole line number in that range. An unchecked box saves null even though
                // the up-down still holds a value.
                AppSettings.Current.Line = Convert.ToInt32(lineNumericUpDown.Value);
            }
            else
            {
                AppSettings.Current.Line = null;
            }

            // Protocol Handlers
            AppSettings.Current.CallToProtocolHandler = (TelephoneApp)calltoProtocolComboBox.SelectedValue;
            AppSettings.Current.TelProtocolHandler = (TelephoneApp)telProtocolComboBox.SelectedValue;
            AppSettings.Current.AutomaticallyLaunch = automaticallyLaunchCheckBox.Checked;

            // Save all the changed settings
            AppSettings.Current.SaveChanges();

			// Setting DialogResult tells the caller of ShowDialog that the settings were saved.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// The test uses the values now in the text boxes, not the saved settings, so the user can
		/// check them before clicking OK. All three fields must be non-empty. Only
		/// PhoneCommunicationException is caught and shown, so any other exception from IPPhone
		/// goes on to the caller.
		/// </summary>
		private void testIPPhoneConnectionButton_Click( object sender, EventArgs e )
		{
			if (ipPhoneHostnameTextBox.Text.Length > 0 &&
			    ipPhoneUsernameTextBox.Text.Length > 0 &&
			    ipPhonePasswordTextBox.Text.Length > 0)
			{
				var phone = new IPPhone(ipPhoneHostnameTextBox.Text, ipPhoneUsernameTextBox.Text, ipPhonePasswordTextBox.Text);
				try
				{
					// The phone is sent two ring requests in a row, and the success message is
					// shown only if neither throws.
					phone.Ring("Classic1.raw");
                    phone.Ring("file://thx-short.726;c=1");
					MessageBox.Show("Outlook Click to Dial connected to the phone successfully. If the Classic 1 ringtone is available in the ring list, you should have heard this ringtone through the phone speaker.", AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
                catch (PhoneCommunicationException ex)
                {
                    string message = ex.Message + "Details: " + ex.ToString();
                    MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
			}
			else
			{
				const string message = "The IP phone hostname, username and password must be specified to test the connection to the IP phone.";
                MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// This mirrors the phone test: it uses the unsaved CME fields and MAC address, asks the
		/// call server for the phone's IP address, and shows it. Only PhoneCommunicationException
		/// is handled here.
		/// </summary>
		private void testCmeConnectionButton_Click( object sender, EventArgs e )
		{

			if (ipPhoneMacAddressTextBox.Text.Length > 0 &&
			    cmeHostnameTextBox.Text.Length > 0 &&
			    cmeXmlUsernameTextBox.Text.Length > 0 &&
			    cmeXmlPasswordTextBox.Text.Length > 0)
			{
				var callServer = new CallServer(cmeHostnameTextBox.Text, cmeXmlUsernameTextBox.Text,
				                                cmeXmlPasswordTextBox.Text);
				try
				{
					var ipAddress = callServer.FindIPPhoneIPAddress(ipPhoneMacAddressTextBox.Text);
                    MessageBox.Show(string.Format("Successfully retrieved the IP address of the IP phone from CME: {0}", ipAddress), AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (PhoneCommunicationException ex)
                {
                    string message = ex.Message + "Details: " + ex.ToString();
                    MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
			}
			else
			{
				const string message = "The IP Phone MAC address and the CME hostname, CME XML Username and CME XML Password must be specified to test the connection to CME.";
                MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

		}

		private void aboutButton_Click( object sender, EventArgs e )
		{
		    // AboutDialog gets the shared ActivationHelper.ActivationWizard, so activation done in
		    // the dialog is seen in the check below.
		    var aboutDialog = new AboutDialog(ActivationHelper.ActivationWizard) {AutoUpdateProductName = "Click to Dial", ShowCheckForUpdate = true};
			aboutDialog.ShowDialog();
			//  The trial has expired and the product has not been activated
			if (!ActivationHelper.ActivationWizard.ActivationService.ActivationProduct.IsActivated &&
			    ActivationHelper.ActivationWizard.ActivationService.ActivationProduct.DaysRemaining == 0)
			{
				// Closing a modal form with Close sets its DialogResult to Cancel, so the options
				// dialog closes without saving once the trial is over and the product is not
				// activated.
				Close();
			}
		}

		/// <summary>
		/// Empty input is ignored. The duplicate test compares the exact text, and leading zeros
		/// are kept by the number box, so "02" and "2" count as different entries. The box is
		/// cleared even when the code was already in the list.
		/// </summary>
		private void addHomeAreaCodeButton_Click(object sender, EventArgs e)
		{
            if (homeAreaCodeNumberBox.Text.Length > 0)
            {
                if (!homeAreaCodesListBox.Items.Contains(homeAreaCodeNumberBox.Text))
                {
                    homeAreaCodesListBox.Items.Add(homeAreaCodeNumberBox.Text);
                }
                homeAreaCodeNumberBox.Text = string.Empty;
            }
		}

		private void removeHomeAreaCodeButton_Click(object sender, EventArgs e)
		{
            RemoveHomeAreaCode();
		}

		private void homeAreaCodesListBox_DoubleClick(object sender, EventArgs e)
		{
            RemoveHomeAreaCode();
		}

		private void homeAreaCodesListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            // The Remove button starts disabled in the designer and is enabled only while an item
            // is selected.
            removeHomeAreaCodeButton.Enabled = homeAreaCodesListBox.SelectedItems.Count > 0;
		}

		private void testButton_Click(object sender, EventArgs e)
		{
		    const string noNumberMessage = "You must enter a number to test.";
		    // Text that is empty or all whitespace is rejected before a normalizer is built.
		    if (String.IsNullOrWhiteSpace(testTextBox.Text))
		    {
                MessageBox.Show(noNumberMessage, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		        testTextBox.Focus();
                return;
		    }

            // The normalizer is built from the current, unsaved control values, so the result
            // shows what the rules on screen would dial. Its arguments are passed in the order the
            // PhoneNumberNormalizer constructor takes them.
            string[] homeAreaCodes = homeAreaCodesListBox.Items.Cast<string>().ToArray();
            var normalizer = new PhoneNumberNormalizer(enableE164CheckBox.Checked, outboundDialPrefixNumberBox.Text,
                                                       internationalDialPrefixNumberBox.Text, homeCountryCodeNumberBox.Text,
                                                       trunkPrefixNumberBox.Text, homeAreaCodes, nationalSpecialNumberPrefixTextBox.Text,
                                                       prependHomeCountryCodeCheckBox.Checked, prependHomeAreaCodeCheckBox.Checked);
            testResultLabel.Text = normalizer.NormalizeNumber(testTextBox.Text);
		}

        private void lineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking only disables the up-down and keeps its value; okButton_Click saves null
            // for the line whenever the box is unchecked.
            lineNumericUpDown.Enabled = lineCheckBox.Checked;
        }

	}
}
