/*
 * Provides the modal options dialog where the user edits the IP phone connection settings and the
 * dialing rules, and checks both before saving. OptionsForm_Load copies
 * Properties.Settings.Default into the controls, okButton_Click validates them and writes them
 * back, and nothing is persisted until then. Two radio buttons choose between dialing the phone's
 * hostname directly and looking up its address in CME by MAC address, and
 * EnableDisablePhoneIdentifiers enables only the fields for the chosen mode. Home area codes are
 * edited in a list box and stored as one semicolon-joined string. The test buttons build
 * BusinessLogic objects from the unsaved field values, so rules and connections can be tried
 * before OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TELTANOR.Components.Activation.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn
{
    /// <summary>
    /// Edits live only in the controls until OK copies them to the settings, so Cancel, Esc or the
    /// About-triggered close discard them.
    /// </summary>
    public class OptionsForm : TELTANOR.Components.Windows.Forms.Windows8Form
    {
        /// <summary>
        /// Disposed in Dispose only when non-null; InitializeComponent as shown never assigns it,
        /// so it stays null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label trunkPrefixLabel;
        private System.Windows.Forms.Label cmeHostnameLabel;
        private System.Windows.Forms.Label cmeXmlUsernameLabel;
        private System.Windows.Forms.Label cmeXmlPasswordLabel;
        private System.Windows.Forms.Label ipPhoneMacAddressLabel;
        private System.Windows.Forms.Label ipPhoneUsernameLabel;
        private System.Windows.Forms.Label ipPhonePasswordLabel;
        private System.Windows.Forms.TextBox cmeHostnameTextBox;
        private System.Windows.Forms.TextBox cmeXmlUsernameTextBox;
        private System.Windows.Forms.TextBox cmeXmlPasswordTextBox;
        private System.Windows.Forms.TextBox ipPhoneMacAddressTextBox;
        private System.Windows.Forms.TextBox ipPhoneUsernameTextBox;
        private System.Windows.Forms.TextBox ipPhonePasswordTextBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox ipPhoneGroupBox;
        private System.Windows.Forms.CheckBox enableE164CheckBox;
        private System.Windows.Forms.GroupBox diallingGroupBox;
        private System.Windows.Forms.Label homeCountryCodeLabel;
        private System.Windows.Forms.Label outboundPrefixLabel;
        private System.Windows.Forms.Label homeAreaCodeLabel;
        private System.Windows.Forms.Label internationalDialPrefixLabel;
        /// <summary>
        /// Staging box for one area code: Add moves its text into homeAreaCodesListBox, and removal
        /// copies an item back here for editing.
        /// </summary>
        private TELTANOR.Components.Windows.Forms.NumberBox homeAreaCodeNumberBox;
        private TELTANOR.Components.Windows.Forms.NumberBox internationalDialPrefixNumberBox;
        private TELTANOR.Components.Windows.Forms.NumberBox trunkPrefixNumberBox;
        private TELTANOR.Components.Windows.Forms.NumberBox homeCountryCodeNumberBox;
        private TELTANOR.Components.Windows.Forms.NumberBox outboundDialPrefixNumberBox;
        private System.Windows.Forms.Label ipPhoneHostnameLabel;
        private System.Windows.Forms.TextBox ipPhoneHostnameTextBox;
        private System.Windows.Forms.RadioButton connectDirectlyToIPPhoneRadioButton;
        private System.Windows.Forms.RadioButton lookupIPAddressRadioButton;
        private System.Windows.Forms.Button testCmeConnectionButton;
        private System.Windows.Forms.Button testIPPhoneConnectionButton;
        private TELTANOR.Components.Windows.Forms.NumberBox nationalSpecialNumberPrefixTextBox;
        private System.Windows.Forms.Label nationalSpecialNumberPrefixLabel;
        private System.Windows.Forms.Button aboutButton;
        private System.Windows.Forms.CheckBox prependHomeCountryCodeCheckBox;
        /// <summary>
        /// Holds the home area codes as strings; okButton_Click joins them with ';' and
        /// OptionsForm_Load splits them back, so items must not contain ';'.
        /// </summary>
        private System.Windows.Forms.ListBox homeAreaCodesListBox;
        private System.Windows.Forms.Button addHomeAreaCodeButton;
        private System.Windows.Forms.Button removeHomeAreaCodeButton;
        private System.Windows.Forms.CheckBox prependHomeAreaCodeCheckBox;
        private System.Windows.Forms.Button testButton;
        private System.Windows.Forms.TextBox testTextBox;
        private System.Windows.Forms.Label testLabel;
        private System.Windows.Forms.Label dialAsLabel;
        private System.Windows.Forms.Label testResultLabel;
        /// <summary>
        /// Gates lineNumericUpDown: checked saves the chosen line, unchecked saves 0, which Load
        /// reads back as "no specific line".
        /// </summary>
        private System.Windows.Forms.CheckBox lineCheckBox;
        /// <summary>
        /// Range is 1 to 32, set in InitializeComponent; it starts disabled and is enabled only
        /// while lineCheckBox is checked.
        /// </summary>
        private System.Windows.Forms.NumericUpDown lineNumericUpDown;

        /// <summary>
        /// Only builds the controls; the saved settings are loaded later by the Load event, so they
        /// are read each time the form is shown.
        /// </summary>
        public OptionsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads both radio buttons rather than trusting the event sender, so it gives the same
        /// result whichever CheckedChanged handler calls it and however many times it runs during
        /// one switch.
        /// </summary>
        private void EnableDisablePhoneIdentifiers()
        {
            // If we are to connect directly to the IP Phone.
            bool connectDirectly = this.connectDirectlyToIPPhoneRadioButton.Checked;
            // Direct mode needs only the hostname; the username and password fields above are used
            // by both modes and are never disabled here.
            this.ipPhoneHostnameLabel.Enabled = connectDirectly;
            this.ipPhoneHostnameTextBox.Enabled = connectDirectly;
            this.testIPPhoneConnectionButton.Enabled = connectDirectly;

            // Else if we should lookup the IP address using CME.
            bool lookupIP = this.lookupIPAddressRadioButton.Checked;
            // Lookup mode needs the MAC address plus the CME hostname and XML credentials; these
            // start disabled in InitializeComponent to match the direct radio button being checked
            // by default.
            this.ipPhoneMacAddressLabel.Enabled = lookupIP;
            this.ipPhoneMacAddressTextBox.Enabled = lookupIP;
            this.cmeHostnameLabel.Enabled = lookupIP;
            this.cmeHostnameTextBox.Enabled = lookupIP;
            this.cmeXmlUsernameLabel.Enabled = lookupIP;
            this.cmeXmlUsernameTextBox.Enabled = lookupIP;
            this.cmeXmlPasswordLabel.Enabled = lookupIP;
            this.cmeXmlPasswordTextBox.Enabled = lookupIP;
            this.testCmeConnectionButton.Enabled = lookupIP;
        }

        /// <summary>
        /// Remove the specified home area code from the home area code list.
        /// </summary>
        private void RemoveHomeAreaCode()
        {
            // SelectedIndex is -1 when nothing is selected, for example on a double-click in the
            // empty part of the list, so the call is then a no-op.
            if (homeAreaCodesListBox.SelectedIndex >= 0)
            {
                // Add the item to the number box.
                var item = homeAreaCodesListBox.SelectedItem.ToString();
                // Overwrites whatever was typed in the entry box, so removing an item lets the
                // user edit it and add it back.
                homeAreaCodeNumberBox.Text = item;

                // Remove the item from the list.
                homeAreaCodesListBox.Items.RemoveAt(homeAreaCodesListBox.SelectedIndex);
            }
        }

        /// <summary>
        /// Runs once per form instance, before it is first shown, so the list box is empty when
        /// AddRange appends to it.
        /// </summary>
        private void OptionsForm_Load(object sender, EventArgs e)
        {
            // Load the current settings.
            this.ipPhoneUsernameTextBox.Text = Properties.Settings.Default.IPPhoneUsername;
            this.ipPhonePasswordTextBox.Text = Properties.Settings.Default.IPPhonePassword;
            this.connectDirectlyToIPPhoneRadioButton.Checked = Properties.Settings.Default.ConnectDirectlyToIPPhone;
            // Both radio buttons are set explicitly; when the saved mode is lookup, the change
            // raises CheckedChanged and so updates which fields are enabled, while the direct mode
            // already matches the designer defaults.
            this.lookupIPAddressRadioButton.Checked = !Properties.Settings.Default.ConnectDirectlyToIPPhone;
            this.ipPhoneHostnameTextBox.Text = Properties.Settings.Default.IPPhoneHostname;
            this.ipPhoneMacAddressTextBox.Text = Properties.Settings.Default.IPPhoneMacAddress;
            this.cmeHostnameTextBox.Text = Properties.Settings.Default.CmeHostname;
            this.cmeXmlUsernameTextBox.Text = Properties.Settings.Default.CmeXmlUsername;
            this.cmeXmlPasswordTextBox.Text = Properties.Settings.Default.CmeXmlPassword;

            this.outboundDialPrefixNumberBox.Text = Properties.Settings.Default.OutboundDialPrefix;
            this.internationalDialPrefixNumberBox.Text = Properties.Settings.Default.InternationalDialPrefix;
            this.homeCountryCodeNumberBox.Text = Properties.Settings.Default.HomeCountryCode;
            this.trunkPrefixNumberBox.Text = Properties.Settings.Default.TrunkPrefix;
            this.nationalSpecialNumberPrefixTextBox.Text = Properties.Settings.Default.NationalSpecialNumberPrefix;
            this.enableE164CheckBox.Checked = Properties.Settings.Default.EnableE164Dialling;
            this.prependHomeCountryCodeCheckBox.Checked = Properties.Settings.Default.PrependHomeCountryCode;
            this.prependHomeAreaCodeCheckBox.Checked = Properties.Settings.Default.PrependHomeAreaCode;
            // RemoveEmptyEntries drops blanks, so "02;03;" gives ["02", "03"] and an empty setting
            // gives no items.
            var areaCodes = Properties.Settings.Default.HomeAreaCode.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            this.homeAreaCodesListBox.Items.AddRange(areaCodes);

            // Any value of 0 or below means no specific line; a positive value checks the box,
            // which through lineCheckBox_CheckedChanged also enables the up-down.
            if (Properties.Settings.Default.Line > 0)
            {
                this.lineCheckBox.Checked = true;
                this.lineNumericUpDown.Value = Properties.Settings.Default.Line;
            }
            else
            {
                this.lineCheckBox.Checked = false;
            }
        }

        private void connectDirectlyToIPPhoneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisablePhoneIdentifiers();
        }

        private void lookupIPAddressRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisablePhoneIdentifiers();
        }

        /// <summary>
        /// Each check shows a message, focuses the offending box and returns without saving;
        /// okButton has no DialogResult of its own, so the form stays open until the final Close.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // Validate the IP Phone username.
            if (this.ipPhoneUsernameTextBox.Text.Length == 0)
            {
                string message = "The IP Phone Username cannot be empty.";
                MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.ipPhoneUsernameTextBox.Focus();
                return;
            }

            // Validate the IP Phone password.
            if (this.ipPhonePasswordTextBox.Text.Length == 0)
            {
                string message = "The IP Phone Password cannot be empty.";
                MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.ipPhonePasswordTextBox.Focus();
                return;
            }

            // If we are to connect directly to the IP Phone.
            if (this.connectDirectlyToIPPhoneRadioButton.Checked)
            {
                // Validate the IP Phone hostname.
                if (this.ipPhoneHostnameTextBox.Text.Length == 0)
                {
                    string message = "The IP Phone Hostname / IP Address cannot be empty if using "
                        + "a direct connection to the phone.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.ipPhoneHostnameTextBox.Focus();
                    return;
                }
            }
            // Else if we are to find the IP Phone using CME.
            else if (this.lookupIPAddressRadioButton.Checked)
            {
                // Validate the IP Phone MAC address.
                if (this.ipPhoneMacAddressTextBox.Text.Length == 0)
                {
                    string message = "The IP Phone MAC Address cannot be empty if "
                        + "using CME MAC address lookup.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.ipPhoneMacAddressTextBox.Focus();
                    return;
                }

                // Validate the CME hostname.
                if (this.cmeHostnameTextBox.Text.Length == 0)
                {
                    string message = "The CME Hostname / IP Address cannot be empty if "
                        + "using CME MAC address lookup.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.cmeHostnameTextBox.Focus();
                    return;
                }

                // Validate the CME XML Username.
                if (this.cmeXmlUsernameTextBox.Text.Length == 0)
                {
                    string message = "The CME XML Username cannot be empty if "
                        + "using CME MAC address lookup.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.cmeXmlUsernameTextBox.Focus();
                    return;
                }

                // Validate the CME XML Password.
                if (this.cmeXmlPasswordTextBox.Text.Length == 0)
                {
                    string message = "The CME XML Password cannot be empty if "
                        + "using CME MAC address lookup.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.cmeXmlPasswordTextBox.Focus();
                    return;
                }
            }

            // Save settings.
            Properties.Settings.Default.IPPhoneUsername = this.ipPhoneUsernameTextBox.Text;
            Properties.Settings.Default.IPPhonePassword = this.ipPhonePasswordTextBox.Text;
            Properties.Settings.Default.ConnectDirectlyToIPPhone = this.connectDirectlyToIPPhoneRadioButton.Checked;
            Properties.Settings.Default.IPPhoneHostname = this.ipPhoneHostnameTextBox.Text;
            Properties.Settings.Default.IPPhoneMacAddress = this.ipPhoneMacAddressTextBox.Text;
            Properties.Settings.Default.CmeHostname = this.cmeHostnameTextBox.Text;
            Properties.Settings.Default.CmeXmlUsername = this.cmeXmlUsernameTextBox.Text;
            Properties.Settings.Default.CmeXmlPassword = this.cmeXmlPasswordTextBox.Text;

            Properties.Settings.Default.OutboundDialPrefix = this.outboundDialPrefixNumberBox.Text;
            Properties.Settings.Default.InternationalDialPrefix = this.internationalDialPrefixNumberBox.Text;
            Properties.Settings.Default.HomeCountryCode = this.homeCountryCodeNumberBox.Text;
            Properties.Settings.Default.TrunkPrefix = this.trunkPrefixNumberBox.Text;
            Properties.Settings.Default.NationalSpecialNumberPrefix = this.nationalSpecialNumberPrefixTextBox.Text;
            Properties.Settings.Default.EnableE164Dialling = this.enableE164CheckBox.Checked;
            Properties.Settings.Default.PrependHomeCountryCode = this.prependHomeCountryCodeCheckBox.Checked;
            Properties.Settings.Default.PrependHomeAreaCode = this.prependHomeAreaCodeCheckBox.Checked;
            // Every item is a string, because items only come from Split in Load or from a
            // NumberBox's Text in Add; ["02", "03"] is stored as "02;03", and an empty list as "".
            Properties.Settings.Default.HomeAreaCode = string.Join(";", homeAreaCodesListBox.Items.Cast<string>());

            // Save the line to dial on.
            if (this.lineCheckBox.Checked)
            {
                // The up-down is limited to 1 to 32, so the decimal always converts to an int
                // without loss.
                Properties.Settings.Default.Line = Convert.ToInt32(this.lineNumericUpDown.Value);
            }
            else
            {
                Properties.Settings.Default.Line = 0;
            }

            // Save the settings.
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

            // Set the result and close the form.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Tests with the current text box values, not the saved settings; only
        /// PhoneCommunicationException is caught, so any other exception from IPPhone leaves this
        /// handler.
        /// </summary>
        private void testIPPhoneConnectionButton_Click(object sender, EventArgs e)
        {
            // All three values are needed to reach the phone directly; if any is empty, the error
            // message below is shown instead of connecting.
            if (this.ipPhoneHostnameTextBox.Text.Length > 0 && this.ipPhoneUsernameTextBox.Text.Length > 0 && this.ipPhonePasswordTextBox.Text.Length > 0)
            {
                // Connect to the IP Phone.
                var ipPhone = new BusinessLogic.IPPhone(this.ipPhoneHostnameTextBox.Text,
                    this.ipPhoneUsernameTextBox.Text, this.ipPhonePasswordTextBox.Text);

                try
                {
                    // Try to ring the ringer.
                    ipPhone.Ring("Classic1.raw");
                    ipPhone.Ring("file://thx-short.726;c=1");
                    
                    // If no exceptions were raised, display a success message.
                    string message = "Outlook Click to Dial connected to the phone successfully. If the Classic 1 ringtone is available in the ring list, you should have heard this ringtone through the phone speaker.";
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                // If an exception occurs connecting to the phone.
                catch (BusinessLogic.PhoneCommunicationException ex)
                {
                    // Display a failure message.
                    MessageBox.Show(this, ex.Message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                string message = "The IP phone hostname, username and password must be specified to test the connection to the IP phone.";
                MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        /// <summary>
        /// Mirrors the IP phone test but goes through the call server: a successful
        /// FindIPPhoneIPAddress for the typed MAC address proves both the CME credentials and the
        /// MAC lookup.
        /// </summary>
        private void testCmeConnectionButton_Click(object sender, System.EventArgs e)
        {
            // All four CME-mode values must be non-empty; the MAC box is limited to 12 characters
            // in InitializeComponent.
            if (this.ipPhoneMacAddressTextBox.Text.Length > 0 && this.cmeHostnameTextBox.Text.Length > 0 && this.cmeXmlUsernameTextBox.Text.Length > 0 && this.cmeXmlPasswordTextBox.Text.Length > 0)
            {
                // Connect to the CallServer via XML.
                var callServer = new BusinessLogic.CallServer(this.cmeHostnameTextBox.Text,
                    this.cmeXmlUsernameTextBox.Text, this.cmeXmlPasswordTextBox.Text);

                try
                {
                    // Try to find the IP Address of the phone.
                    var ipAddress = callServer.FindIPPhoneIPAddress(this.ipPhoneMacAddressTextBox.Text);

                    // If no exceptions were raised, display a success message.
                    string message = string.Format("Successfully retrieved the IP address of the IP phone from CME: {0}", ipAddress);
                    MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                // If an exception occurs connecting to the call server.
                catch (BusinessLogic.PhoneCommunicationException ex)
                {
                    // Display a failure message.
                    MessageBox.Show(this, ex.Message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                string message = "The IP Phone MAC address and the CME hostname, CME XML Username and CME XML Password must be specified to test the connection to CME.";
                MessageBox.Show(this, message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        /// <summary>
        /// After the modal About dialog returns, the activation state is checked again, because
        /// activating or not activating from that dialog can change it.
        /// </summary>
        private void aboutButton_Click(object sender, EventArgs e)
        {
            // Shows the about form.
            var form = new TELTANOR.Components.Activation.Windows.Forms.AboutDialog(ActivationHelper.ActivationWizard);

            // Enable check for updates should always be visible in this form.
            form.ShowCheckForUpdate = true;

            form.ShowDialog();

            // If the product has not been activated and the trial expired, then close the options form.
            if (!ActivationHelper.ActivationWizard.ActivationService.ActivationProduct.IsActivated
                && ActivationHelper.ActivationWizard.ActivationService.ActivationProduct.DaysRemaining == 0)
            {
                // Closing here skips okButton_Click, so no edits are saved; a modal form closed
                // this way returns DialogResult.Cancel to its caller.
                this.Close();
            }
        }

        /// <summary>
        /// Empty text is ignored; the entry box is cleared even when the code is already listed, so
        /// a duplicate just disappears from the box.
        /// </summary>
        private void addHomeAreaCodeButton_Click(object sender, EventArgs e)
        {
            if (homeAreaCodeNumberBox.Text.Length > 0)
            {
                // Add the home area code to the list box if it is not already in the list.
                if (!homeAreaCodesListBox.Items.Contains(homeAreaCodeNumberBox.Text))
                {
                    homeAreaCodesListBox.Items.Add(homeAreaCodeNumberBox.Text);
                }

                // Clear out the home area code number box.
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

        /// <summary>
        /// Keeps Remove usable only while an item is selected; the designer starts the button
        /// disabled.
        /// </summary>
        private void homeAreaCodesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Enable the Remove button if an item is selected.
            removeHomeAreaCodeButton.Enabled = homeAreaCodesListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Lets the user try the dialing rules on a sample number using the unsaved control values,
        /// so nothing has to be saved first.
        /// </summary>
        private void testButton_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty, so the normalizer is never called with it.
            if (string.IsNullOrWhiteSpace(testTextBox.Text))
            {
                string message = "You must enter a number to test.";
                MessageBox.Show(message, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                testTextBox.Focus();
            }
            else
            {
                // Retrieve the list of current home area codes from the list box.
                var homeAreaCodes = homeAreaCodesListBox.Items.Cast<string>().ToArray();

                // Initialize the phone number normalizer with the dialing rules.
                var phoneNumberNormalizer = new BusinessLogic.PhoneNumberNormalizer(
                    enableE164CheckBox.Checked, outboundDialPrefixNumberBox.Text,
                    internationalDialPrefixNumberBox.Text, homeCountryCodeNumberBox.Text,
                    trunkPrefixNumberBox.Text, homeAreaCodes,
                    nationalSpecialNumberPrefixTextBox.Text, prependHomeCountryCodeCheckBox.Checked,
                    prependHomeAreaCodeCheckBox.Checked);

                // Set the normalized phone number by using the phone number normalizer.
                testResultLabel.Text = phoneNumberNormalizer.NormalizeNumber(testTextBox.Text);
            }
        }

        /// <summary>
        /// Disabling the up-down keeps its value, so it is restored if the box is checked again;
        /// okButton_Click saves 0 while the box is unchecked.
        /// </summary>
        private void lineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lineNumericUpDown.Enabled = lineCheckBox.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only for an explicit Dispose call; the base class always runs
            // so the child controls are released.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires all event handlers; a handler not attached
        /// here never runs. The CME fields and Remove button start disabled to match the direct
        /// radio button being checked and the empty list. NumberBoxes allow empty text, keep
        /// leading zeros, accept * and #, and have their own maxima. The password boxes are masked.
        /// cancelButton carries DialogResult.Cancel and is the form's CancelButton, so Esc or
        /// Cancel closes without saving, while AcceptButton routes Enter through okButton_Click's
        /// validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.trunkPrefixLabel = new System.Windows.Forms.Label();
            this.cmeHostnameLabel = new System.Windows.Forms.Label();
            this.cmeXmlUsernameLabel = new System.Windows.Forms.Label();
            this.cmeXmlPasswordLabel = new System.Windows.Forms.Label();
            this.ipPhoneMacAddressLabel = new System.Windows.Forms.Label();
            this.ipPhoneUsernameLabel = new System.Windows.Forms.Label();
            this.ipPhonePasswordLabel = new System.Windows.Forms.Label();
            this.cmeHostnameTextBox = new System.Windows.Forms.TextBox();
            this.cmeXmlUsernameTextBox = new System.Windows.Forms.TextBox();
            this.cmeXmlPasswordTextBox = new System.Windows.Forms.TextBox();
            this.ipPhoneMacAddressTextBox = new System.Windows.Forms.TextBox();
            this.ipPhoneUsernameTextBox = new System.Windows.Forms.TextBox();
            this.ipPhonePasswordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.ipPhoneGroupBox = new System.Windows.Forms.GroupBox();
            this.testIPPhoneConnectionButton = new System.Windows.Forms.Button();
            this.testCmeConnectionButton = new System.Windows.Forms.Button();
            this.lookupIPAddressRadioButton = new System.Windows.Forms.RadioButton();
            this.connectDirectlyToIPPhoneRadioButton = new System.Windows.Forms.RadioButton();
            this.ipPhoneHostnameLabel = new System.Windows.Forms.Label();
            this.ipPhoneHostnameTextBox = new System.Windows.Forms.TextBox();
            this.enableE164CheckBox = new System.Windows.Forms.CheckBox();
            this.diallingGroupBox = new System.Windows.Forms.GroupBox();
            this.lineCheckBox = new System.Windows.Forms.CheckBox();
            this.lineNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.dialAsLabel = new System.Windows.Forms.Label();
            this.testResultLabel = new System.Windows.Forms.Label();
            this.testButton = new System.Windows.Forms.Button();
            this.testTextBox = new System.Windows.Forms.TextBox();
            this.testLabel = new System.Windows.Forms.Label();
            this.removeHomeAreaCodeButton = new System.Windows.Forms.Button();
            this.addHomeAreaCodeButton = new System.Windows.Forms.Button();
            this.homeAreaCodesListBox = new System.Windows.Forms.ListBox();
            this.prependHomeAreaCodeCheckBox = new System.Windows.Forms.CheckBox();
            this.prependHomeCountryCodeCheckBox = new System.Windows.Forms.CheckBox();
            this.homeAreaCodeNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.internationalDialPrefixNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.nationalSpecialNumberPrefixTextBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.trunkPrefixNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.homeCountryCodeNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.outboundDialPrefixNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();
            this.homeAreaCodeLabel = new System.Windows.Forms.Label();
            this.homeCountryCodeLabel = new System.Windows.Forms.Label();
            this.internationalDialPrefixLabel = new System.Windows.Forms.Label();
            this.nationalSpecialNumberPrefixLabel = new System.Windows.Forms.Label();
            this.outboundPrefixLabel = new System.Windows.Forms.Label();
            this.aboutButton = new System.Windows.Forms.Button();
            this.ipPhoneGroupBox.SuspendLayout();
            this.diallingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // trunkPrefixLabel
            // 
            this.trunkPrefixLabel.AutoSize = true;
            this.trunkPrefixLabel.Location = new System.Drawing.Point(8, 123);
            this.trunkPrefixLabel.Name = "trunkPrefixLabel";
            this.trunkPrefixLabel.Size = new System.Drawing.Size(107, 13);
            this.trunkPrefixLabel.TabIndex = 8;
            this.trunkPrefixLabel.Text = "Trunk Prefix (e.g. 0):";
            // 
            // cmeHostnameLabel
            // 
            this.cmeHostnameLabel.AutoSize = true;
            this.cmeHostnameLabel.Enabled = false;
            this.cmeHostnameLabel.Location = new System.Drawing.Point(24, 227);
            this.cmeHostnameLabel.Name = "cmeHostnameLabel";
            this.cmeHostnameLabel.Size = new System.Drawing.Size(151, 13);
            this.cmeHostnameLabel.TabIndex = 11;
            this.cmeHostnameLabel.Text = "CME Hostname / IP Address:";
            // 
            // cmeXmlUsernameLabel
            // 
            this.cmeXmlUsernameLabel.AutoSize = true;
            this.cmeXmlUsernameLabel.Enabled = false;
            this.cmeXmlUsernameLabel.Location = new System.Drawing.Point(24, 251);
            this.cmeXmlUsernameLabel.Name = "cmeXmlUsernameLabel";
            this.cmeXmlUsernameLabel.Size = new System.Drawing.Size(111, 13);
            this.cmeXmlUsernameLabel.TabIndex = 13;
            this.cmeXmlUsernameLabel.Text = "CME XML Username:";
            // 
            // cmeXmlPasswordLabel
            // 
            this.cmeXmlPasswordLabel.AutoSize = true;
            this.cmeXmlPasswordLabel.Enabled = false;
            this.cmeXmlPasswordLabel.Location = new System.Drawing.Point(24, 275);
            this.cmeXmlPasswordLabel.Name = "cmeXmlPasswordLabel";
            this.cmeXmlPasswordLabel.Size = new System.Drawing.Size(109, 13);
            this.cmeXmlPasswordLabel.TabIndex = 15;
            this.cmeXmlPasswordLabel.Text = "CME XML Password:";
            // 
            // ipPhoneMacAddressLabel
            // 
            this.ipPhoneMacAddressLabel.AutoSize = true;
            this.ipPhoneMacAddressLabel.Enabled = false;
            this.ipPhoneMacAddressLabel.Location = new System.Drawing.Point(24, 203);
            this.ipPhoneMacAddressLabel.Name = "ipPhoneMacAddressLabel";
            this.ipPhoneMacAddressLabel.Size = new System.Drawing.Size(126, 13);
            this.ipPhoneMacAddressLabel.TabIndex = 9;
            this.ipPhoneMacAddressLabel.Text = "IP Phone MAC Address:";
            // 
            // ipPhoneUsernameLabel
            // 
            this.ipPhoneUsernameLabel.AutoSize = true;
            this.ipPhoneUsernameLabel.Location = new System.Drawing.Point(8, 27);
            this.ipPhoneUsernameLabel.Name = "ipPhoneUsernameLabel";
            this.ipPhoneUsernameLabel.Size = new System.Drawing.Size(61, 13);
            this.ipPhoneUsernameLabel.TabIndex = 0;
            this.ipPhoneUsernameLabel.Text = "Username:";
            // 
            // ipPhonePasswordLabel
            // 
            this.ipPhonePasswordLabel.AutoSize = true;
            this.ipPhonePasswordLabel.Location = new System.Drawing.Point(8, 51);
            this.ipPhonePasswordLabel.Name = "ipPhonePasswordLabel";
            this.ipPhonePasswordLabel.Size = new System.Drawing.Size(59, 13);
            this.ipPhonePasswordLabel.TabIndex = 2;
            this.ipPhonePasswordLabel.Text = "Password:";
            // 
            // cmeHostnameTextBox
            // 
            this.cmeHostnameTextBox.Enabled = false;
            this.cmeHostnameTextBox.Location = new System.Drawing.Point(208, 224);
            this.cmeHostnameTextBox.Name = "cmeHostnameTextBox";
            this.cmeHostnameTextBox.Size = new System.Drawing.Size(232, 22);
            this.cmeHostnameTextBox.TabIndex = 12;
            // 
            // cmeXmlUsernameTextBox
            // 
            this.cmeXmlUsernameTextBox.Enabled = false;
            this.cmeXmlUsernameTextBox.Location = new System.Drawing.Point(208, 248);
            this.cmeXmlUsernameTextBox.Name = "cmeXmlUsernameTextBox";
            this.cmeXmlUsernameTextBox.Size = new System.Drawing.Size(232, 22);
            this.cmeXmlUsernameTextBox.TabIndex = 14;
            // 
            // cmeXmlPasswordTextBox
            // 
            this.cmeXmlPasswordTextBox.Enabled = false;
            this.cmeXmlPasswordTextBox.Location = new System.Drawing.Point(208, 272);
            this.cmeXmlPasswordTextBox.Name = "cmeXmlPasswordTextBox";
            this.cmeXmlPasswordTextBox.Size = new System.Drawing.Size(232, 22);
            this.cmeXmlPasswordTextBox.TabIndex = 16;
            this.cmeXmlPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // ipPhoneMacAddressTextBox
            // 
            this.ipPhoneMacAddressTextBox.Enabled = false;
            this.ipPhoneMacAddressTextBox.Location = new System.Drawing.Point(208, 200);
            this.ipPhoneMacAddressTextBox.MaxLength = 12;
            this.ipPhoneMacAddressTextBox.Name = "ipPhoneMacAddressTextBox";
            this.ipPhoneMacAddressTextBox.Size = new System.Drawing.Size(120, 22);
            this.ipPhoneMacAddressTextBox.TabIndex = 10;
            // 
            // ipPhoneUsernameTextBox
            // 
            this.ipPhoneUsernameTextBox.Location = new System.Drawing.Point(80, 24);
            this.ipPhoneUsernameTextBox.Name = "ipPhoneUsernameTextBox";
            this.ipPhoneUsernameTextBox.Size = new System.Drawing.Size(360, 22);
            this.ipPhoneUsernameTextBox.TabIndex = 1;
            // 
            // ipPhonePasswordTextBox
            // 
            this.ipPhonePasswordTextBox.Location = new System.Drawing.Point(80, 48);
            this.ipPhonePasswordTextBox.Name = "ipPhonePasswordTextBox";
            this.ipPhonePasswordTextBox.Size = new System.Drawing.Size(360, 22);
            this.ipPhonePasswordTextBox.TabIndex = 3;
            this.ipPhonePasswordTextBox.UseSystemPasswordChar = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(816, 344);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(896, 344);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ipPhoneGroupBox
            // 
            this.ipPhoneGroupBox.Controls.Add(this.testIPPhoneConnectionButton);
            this.ipPhoneGroupBox.Controls.Add(this.testCmeConnectionButton);
            this.ipPhoneGroupBox.Controls.Add(this.cmeHostnameTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.cmeHostnameLabel);
            this.ipPhoneGroupBox.Controls.Add(this.lookupIPAddressRadioButton);
            this.ipPhoneGroupBox.Controls.Add(this.cmeXmlUsernameLabel);
            this.ipPhoneGroupBox.Controls.Add(this.connectDirectlyToIPPhoneRadioButton);
            this.ipPhoneGroupBox.Controls.Add(this.cmeXmlPasswordLabel);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneMacAddressTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.cmeXmlUsernameTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneMacAddressLabel);
            this.ipPhoneGroupBox.Controls.Add(this.cmeXmlPasswordTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneHostnameLabel);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneUsernameLabel);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhonePasswordLabel);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneHostnameTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhoneUsernameTextBox);
            this.ipPhoneGroupBox.Controls.Add(this.ipPhonePasswordTextBox);
            this.ipPhoneGroupBox.Location = new System.Drawing.Point(8, 8);
            this.ipPhoneGroupBox.Name = "ipPhoneGroupBox";
            this.ipPhoneGroupBox.Size = new System.Drawing.Size(456, 328);
            this.ipPhoneGroupBox.TabIndex = 0;
            this.ipPhoneGroupBox.TabStop = false;
            this.ipPhoneGroupBox.Text = "IP Phone";
            // 
            // testIPPhoneConnectionButton
            // 
            this.testIPPhoneConnectionButton.Location = new System.Drawing.Point(24, 136);
            this.testIPPhoneConnectionButton.Name = "testIPPhoneConnectionButton";
            this.testIPPhoneConnectionButton.Size = new System.Drawing.Size(155, 23);
            this.testIPPhoneConnectionButton.TabIndex = 7;
            this.testIPPhoneConnectionButton.Text = "Test IP Phone Connection";
            this.testIPPhoneConnectionButton.UseVisualStyleBackColor = true;
            this.testIPPhoneConnectionButton.Click += new System.EventHandler(this.testIPPhoneConnectionButton_Click);
            // 
            // testCmeConnectionButton
            // 
            this.testCmeConnectionButton.Enabled = false;
            this.testCmeConnectionButton.Location = new System.Drawing.Point(24, 296);
            this.testCmeConnectionButton.Name = "testCmeConnectionButton";
            this.testCmeConnectionButton.Size = new System.Drawing.Size(131, 23);
            this.testCmeConnectionButton.TabIndex = 17;
            this.testCmeConnectionButton.Text = "Test CME Connection";
            this.testCmeConnectionButton.UseVisualStyleBackColor = true;
            this.testCmeConnectionButton.Click += new System.EventHandler(this.testCmeConnectionButton_Click);
            // 
            // lookupIPAddressRadioButton
            // 
            this.lookupIPAddressRadioButton.AutoSize = true;
            this.lookupIPAddressRadioButton.Location = new System.Drawing.Point(8, 176);
            this.lookupIPAddressRadioButton.Name = "lookupIPAddressRadioButton";
            this.lookupIPAddressRadioButton.Size = new System.Drawing.Size(387, 17);
            this.lookupIPAddressRadioButton.TabIndex = 8;
            this.lookupIPAddressRadioButton.Text = "Look up the IP Address of the IP Phone in CME using the MAC Address";
            this.lookupIPAddressRadioButton.UseVisualStyleBackColor = true;
            this.lookupIPAddressRadioButton.CheckedChanged += new System.EventHandler(this.lookupIPAddressRadioButton_CheckedChanged);
            // 
            // connectDirectlyToIPPhoneRadioButton
            // 
            this.connectDirectlyToIPPhoneRadioButton.AutoSize = true;
            this.connectDirectlyToIPPhoneRadioButton.Checked = true;
            this.connectDirectlyToIPPhoneRadioButton.Location = new System.Drawing.Point(8, 88);
            this.connectDirectlyToIPPhoneRadioButton.Name = "connectDirectlyToIPPhoneRadioButton";
            this.connectDirectlyToIPPhoneRadioButton.Size = new System.Drawing.Size(190, 17);
            this.connectDirectlyToIPPhoneRadioButton.TabIndex = 4;
            this.connectDirectlyToIPPhoneRadioButton.TabStop = true;
            this.connectDirectlyToIPPhoneRadioButton.Text = "Connect directly to the IP Phone";
            this.connectDirectlyToIPPhoneRadioButton.UseVisualStyleBackColor = true;
            this.connectDirectlyToIPPhoneRadioButton.CheckedChanged += new System.EventHandler(this.connectDirectlyToIPPhoneRadioButton_CheckedChanged);
            // 
            // ipPhoneHostnameLabel
            // 
            this.ipPhoneHostnameLabel.AutoSize = true;
            this.ipPhoneHostnameLabel.Location = new System.Drawing.Point(24, 115);
            this.ipPhoneHostnameLabel.Name = "ipPhoneHostnameLabel";
            this.ipPhoneHostnameLabel.Size = new System.Drawing.Size(173, 13);
            this.ipPhoneHostnameLabel.TabIndex = 5;
            this.ipPhoneHostnameLabel.Text = "IP Phone Hostname / IP Address:";
            // 
            // ipPhoneHostnameTextBox
            // 
            this.ipPhoneHostnameTextBox.Location = new System.Drawing.Point(208, 112);
            this.ipPhoneHostnameTextBox.Name = "ipPhoneHostnameTextBox";
            this.ipPhoneHostnameTextBox.Size = new System.Drawing.Size(232, 22);
            this.ipPhoneHostnameTextBox.TabIndex = 6;
            // 
            // enableE164CheckBox
            // 
            this.enableE164CheckBox.AutoSize = true;
            this.enableE164CheckBox.Location = new System.Drawing.Point(8, 160);
            this.enableE164CheckBox.Name = "enableE164CheckBox";
            this.enableE164CheckBox.Size = new System.Drawing.Size(315, 17);
            this.enableE164CheckBox.TabIndex = 15;
            this.enableE164CheckBox.Text = "Enable E.164 dialling for numbers stored in E.164 format";
            this.enableE164CheckBox.UseVisualStyleBackColor = true;
            // 
            // diallingGroupBox
            // 
            this.diallingGroupBox.Controls.Add(this.lineCheckBox);
            this.diallingGroupBox.Controls.Add(this.lineNumericUpDown);
            this.diallingGroupBox.Controls.Add(this.dialAsLabel);
            this.diallingGroupBox.Controls.Add(this.testResultLabel);
            this.diallingGroupBox.Controls.Add(this.testButton);
            this.diallingGroupBox.Controls.Add(this.testTextBox);
            this.diallingGroupBox.Controls.Add(this.testLabel);
            this.diallingGroupBox.Controls.Add(this.removeHomeAreaCodeButton);
            this.diallingGroupBox.Controls.Add(this.addHomeAreaCodeButton);
            this.diallingGroupBox.Controls.Add(this.homeAreaCodesListBox);
            this.diallingGroupBox.Controls.Add(this.prependHomeAreaCodeCheckBox);
            this.diallingGroupBox.Controls.Add(this.prependHomeCountryCodeCheckBox);
            this.diallingGroupBox.Controls.Add(this.homeAreaCodeNumberBox);
            this.diallingGroupBox.Controls.Add(this.internationalDialPrefixNumberBox);
            this.diallingGroupBox.Controls.Add(this.nationalSpecialNumberPrefixTextBox);
            this.diallingGroupBox.Controls.Add(this.trunkPrefixNumberBox);
            this.diallingGroupBox.Controls.Add(this.homeCountryCodeNumberBox);
            this.diallingGroupBox.Controls.Add(this.outboundDialPrefixNumberBox);
            this.diallingGroupBox.Controls.Add(this.enableE164CheckBox);
            this.diallingGroupBox.Controls.Add(this.homeAreaCodeLabel);
            this.diallingGroupBox.Controls.Add(this.homeCountryCodeLabel);
            this.diallingGroupBox.Controls.Add(this.internationalDialPrefixLabel);
            this.diallingGroupBox.Controls.Add(this.nationalSpecialNumberPrefixLabel);
            this.diallingGroupBox.Controls.Add(this.outboundPrefixLabel);
            this.diallingGroupBox.Controls.Add(this.trunkPrefixLabel);
            this.diallingGroupBox.Location = new System.Drawing.Point(472, 8);
            this.diallingGroupBox.Name = "diallingGroupBox";
            this.diallingGroupBox.Size = new System.Drawing.Size(504, 328);
            this.diallingGroupBox.TabIndex = 1;
            this.diallingGroupBox.TabStop = false;
            this.diallingGroupBox.Text = "Dialing";
            // 
            // lineCheckBox
            // 
            this.lineCheckBox.AutoSize = true;
            this.lineCheckBox.Location = new System.Drawing.Point(8, 296);
            this.lineCheckBox.Name = "lineCheckBox";
            this.lineCheckBox.Size = new System.Drawing.Size(135, 17);
            this.lineCheckBox.TabIndex = 23;
            this.lineCheckBox.Text = "Dial on a specific line";
            this.lineCheckBox.UseVisualStyleBackColor = true;
            this.lineCheckBox.CheckedChanged += new System.EventHandler(this.lineCheckBox_CheckedChanged);
            // 
            // lineNumericUpDown
            // 
            this.lineNumericUpDown.Enabled = false;
            this.lineNumericUpDown.Location = new System.Drawing.Point(152, 296);
            this.lineNumericUpDown.Maximum = new decimal(new int[] {
            32,
            0,
            0,
            0});
            this.lineNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.lineNumericUpDown.Name = "lineNumericUpDown";
            this.lineNumericUpDown.Size = new System.Drawing.Size(48, 22);
            this.lineNumericUpDown.TabIndex = 24;
            this.lineNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dialAsLabel
            // 
            this.dialAsLabel.AutoSize = true;
            this.dialAsLabel.Location = new System.Drawing.Point(8, 267);
            this.dialAsLabel.Name = "dialAsLabel";
            this.dialAsLabel.Size = new System.Drawing.Size(44, 13);
            this.dialAsLabel.TabIndex = 21;
            this.dialAsLabel.Text = "Dial as:";
            // 
            // testResultLabel
            // 
            this.testResultLabel.AutoSize = true;
            this.testResultLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.testResultLabel.Location = new System.Drawing.Point(120, 267);
            this.testResultLabel.Name = "testResultLabel";
            this.testResultLabel.Size = new System.Drawing.Size(0, 13);
            this.testResultLabel.TabIndex = 22;
            // 
            // testButton
            // 
            this.testButton.Location = new System.Drawing.Point(416, 240);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 23);
            this.testButton.TabIndex = 20;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // testTextBox
            // 
            this.testTextBox.Location = new System.Drawing.Point(120, 240);
            this.testTextBox.Name = "testTextBox";
            this.testTextBox.Size = new System.Drawing.Size(288, 22);
            this.testTextBox.TabIndex = 19;
            // 
            // testLabel
            // 
            this.testLabel.AutoSize = true;
            this.testLabel.Location = new System.Drawing.Point(8, 243);
            this.testLabel.Name = "testLabel";
            this.testLabel.Size = new System.Drawing.Size(101, 13);
            this.testLabel.TabIndex = 18;
            this.testLabel.Text = "Test Dialing Rules:";
            // 
            // removeHomeAreaCodeButton
            // 
            this.removeHomeAreaCodeButton.Enabled = false;
            this.removeHomeAreaCodeButton.Location = new System.Drawing.Point(416, 48);
            this.removeHomeAreaCodeButton.Name = "removeHomeAreaCodeButton";
            this.removeHomeAreaCodeButton.Size = new System.Drawing.Size(75, 23);
            this.removeHomeAreaCodeButton.TabIndex = 13;
            this.removeHomeAreaCodeButton.Text = "Remove";
            this.removeHomeAreaCodeButton.UseVisualStyleBackColor = true;
            this.removeHomeAreaCodeButton.Click += new System.EventHandler(this.removeHomeAreaCodeButton_Click);
            // 
            // addHomeAreaCodeButton
            // 
            this.addHomeAreaCodeButton.Location = new System.Drawing.Point(336, 48);
            this.addHomeAreaCodeButton.Name = "addHomeAreaCodeButton";
            this.addHomeAreaCodeButton.Size = new System.Drawing.Size(75, 23);
            this.addHomeAreaCodeButton.TabIndex = 12;
            this.addHomeAreaCodeButton.Text = "Add";
            this.addHomeAreaCodeButton.UseVisualStyleBackColor = true;
            this.addHomeAreaCodeButton.Click += new System.EventHandler(this.addHomeAreaCodeButton_Click);
            // 
            // homeAreaCodesListBox
            // 
            this.homeAreaCodesListBox.FormattingEnabled = true;
            this.homeAreaCodesListBox.Location = new System.Drawing.Point(288, 80);
            this.homeAreaCodesListBox.Name = "homeAreaCodesListBox";
            this.homeAreaCodesListBox.ScrollAlwaysVisible = true;
            this.homeAreaCodesListBox.Size = new System.Drawing.Size(200, 56);
            this.homeAreaCodesListBox.TabIndex = 14;
            this.homeAreaCodesListBox.SelectedIndexChanged += new System.EventHandler(this.homeAreaCodesListBox_SelectedIndexChanged);
            this.homeAreaCodesListBox.DoubleClick += new System.EventHandler(this.homeAreaCodesListBox_DoubleClick);
            // 
            // prependHomeAreaCodeCheckBox
            // 
            this.prependHomeAreaCodeCheckBox.AutoSize = true;
            this.prependHomeAreaCodeCheckBox.Location = new System.Drawing.Point(8, 208);
            this.prependHomeAreaCodeCheckBox.Name = "prependHomeAreaCodeCheckBox";
            this.prependHomeAreaCodeCheckBox.Size = new System.Drawing.Size(278, 17);
            this.prependHomeAreaCodeCheckBox.TabIndex = 17;
            this.prependHomeAreaCodeCheckBox.Text = "Include the Home Area Code for in-area numbers";
            this.prependHomeAreaCodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // prependHomeCountryCodeCheckBox
            // 
            this.prependHomeCountryCodeCheckBox.AutoSize = true;
            this.prependHomeCountryCodeCheckBox.Location = new System.Drawing.Point(8, 184);
            this.prependHomeCountryCodeCheckBox.Name = "prependHomeCountryCodeCheckBox";
            this.prependHomeCountryCodeCheckBox.Size = new System.Drawing.Size(411, 17);
            this.prependHomeCountryCodeCheckBox.TabIndex = 16;
            this.prependHomeCountryCodeCheckBox.Text = "Include the Home Country Code for in-country numbers with an Area Code";
            this.prependHomeCountryCodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // homeAreaCodeNumberBox
            // 
            this.homeAreaCodeNumberBox.AllowEmpty = true;
            this.homeAreaCodeNumberBox.EmptyText = null;
            this.homeAreaCodeNumberBox.Location = new System.Drawing.Point(288, 48);
            this.homeAreaCodeNumberBox.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.homeAreaCodeNumberBox.MaxSignificantFigures = 4;
            this.homeAreaCodeNumberBox.Name = "homeAreaCodeNumberBox";
            this.homeAreaCodeNumberBox.OtherAllowedChars = "*#";
            this.homeAreaCodeNumberBox.PreserveLeadingZeros = true;
            this.homeAreaCodeNumberBox.Size = new System.Drawing.Size(40, 22);
            this.homeAreaCodeNumberBox.TabIndex = 11;
            this.homeAreaCodeNumberBox.Text = "";
            this.homeAreaCodeNumberBox.TrimInsignificantZeros = false;
            // 
            // internationalDialPrefixNumberBox
            // 
            this.internationalDialPrefixNumberBox.AllowEmpty = true;
            this.internationalDialPrefixNumberBox.EmptyText = null;
            this.internationalDialPrefixNumberBox.Location = new System.Drawing.Point(224, 72);
            this.internationalDialPrefixNumberBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.internationalDialPrefixNumberBox.MaxSignificantFigures = 4;
            this.internationalDialPrefixNumberBox.Name = "internationalDialPrefixNumberBox";
            this.internationalDialPrefixNumberBox.OtherAllowedChars = "*#";
            this.internationalDialPrefixNumberBox.PreserveLeadingZeros = true;
            this.internationalDialPrefixNumberBox.Size = new System.Drawing.Size(40, 22);
            this.internationalDialPrefixNumberBox.TabIndex = 5;
            this.internationalDialPrefixNumberBox.Text = "";
            this.internationalDialPrefixNumberBox.TrimInsignificantZeros = false;
            // 
            // nationalSpecialNumberPrefixTextBox
            // 
            this.nationalSpecialNumberPrefixTextBox.AllowEmpty = true;
            this.nationalSpecialNumberPrefixTextBox.EmptyText = null;
            this.nationalSpecialNumberPrefixTextBox.Location = new System.Drawing.Point(224, 96);
            this.nationalSpecialNumberPrefixTextBox.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.nationalSpecialNumberPrefixTextBox.MaxSignificantFigures = 4;
            this.nationalSpecialNumberPrefixTextBox.Name = "nationalSpecialNumberPrefixTextBox";
            this.nationalSpecialNumberPrefixTextBox.OtherAllowedChars = "*#";
            this.nationalSpecialNumberPrefixTextBox.PreserveLeadingZeros = true;
            this.nationalSpecialNumberPrefixTextBox.Size = new System.Drawing.Size(40, 22);
            this.nationalSpecialNumberPrefixTextBox.TabIndex = 7;
            this.nationalSpecialNumberPrefixTextBox.Text = "";
            this.nationalSpecialNumberPrefixTextBox.TrimInsignificantZeros = false;
            // 
            // trunkPrefixNumberBox
            // 
            this.trunkPrefixNumberBox.AllowEmpty = true;
            this.trunkPrefixNumberBox.EmptyText = null;
            this.trunkPrefixNumberBox.Location = new System.Drawing.Point(224, 120);
            this.trunkPrefixNumberBox.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.trunkPrefixNumberBox.MaxSignificantFigures = 4;
            this.trunkPrefixNumberBox.Name = "trunkPrefixNumberBox";
            this.trunkPrefixNumberBox.OtherAllowedChars = "*#";
            this.trunkPrefixNumberBox.PreserveLeadingZeros = true;
            this.trunkPrefixNumberBox.Size = new System.Drawing.Size(40, 22);
            this.trunkPrefixNumberBox.TabIndex = 9;
            this.trunkPrefixNumberBox.Text = "";
            this.trunkPrefixNumberBox.TrimInsignificantZeros = false;
            // 
            // homeCountryCodeNumberBox
            // 
            this.homeCountryCodeNumberBox.AllowEmpty = true;
            this.homeCountryCodeNumberBox.EmptyText = null;
            this.homeCountryCodeNumberBox.Location = new System.Drawing.Point(224, 48);
            this.homeCountryCodeNumberBox.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.homeCountryCodeNumberBox.MaxSignificantFigures = 4;
            this.homeCountryCodeNumberBox.Name = "homeCountryCodeNumberBox";
            this.homeCountryCodeNumberBox.OtherAllowedChars = "*#";
            this.homeCountryCodeNumberBox.PreserveLeadingZeros = true;
            this.homeCountryCodeNumberBox.Size = new System.Drawing.Size(40, 22);
            this.homeCountryCodeNumberBox.TabIndex = 3;
            this.homeCountryCodeNumberBox.Text = "";
            this.homeCountryCodeNumberBox.TrimInsignificantZeros = false;
            // 
            // outboundDialPrefixNumberBox
            // 
            this.outboundDialPrefixNumberBox.AllowEmpty = true;
            this.outboundDialPrefixNumberBox.EmptyText = null;
            this.outboundDialPrefixNumberBox.Location = new System.Drawing.Point(224, 24);
            this.outboundDialPrefixNumberBox.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.outboundDialPrefixNumberBox.MaxSignificantFigures = 4;
            this.outboundDialPrefixNumberBox.Name = "outboundDialPrefixNumberBox";
            this.outboundDialPrefixNumberBox.OtherAllowedChars = "*#";
            this.outboundDialPrefixNumberBox.PreserveLeadingZeros = true;
            this.outboundDialPrefixNumberBox.Size = new System.Drawing.Size(40, 22);
            this.outboundDialPrefixNumberBox.TabIndex = 1;
            this.outboundDialPrefixNumberBox.Text = "";
            this.outboundDialPrefixNumberBox.TrimInsignificantZeros = false;
            // 
            // homeAreaCodeLabel
            // 
            this.homeAreaCodeLabel.AutoSize = true;
            this.homeAreaCodeLabel.Location = new System.Drawing.Point(288, 27);
            this.homeAreaCodeLabel.Name = "homeAreaCodeLabel";
            this.homeAreaCodeLabel.Size = new System.Drawing.Size(107, 13);
            this.homeAreaCodeLabel.TabIndex = 10;
            this.homeAreaCodeLabel.Text = "Home Area Code(s):";
            // 
            // homeCountryCodeLabel
            // 
            this.homeCountryCodeLabel.AutoSize = true;
            this.homeCountryCodeLabel.Location = new System.Drawing.Point(8, 51);
            this.homeCountryCodeLabel.Name = "homeCountryCodeLabel";
            this.homeCountryCodeLabel.Size = new System.Drawing.Size(114, 13);
            this.homeCountryCodeLabel.TabIndex = 2;
            this.homeCountryCodeLabel.Text = "Home Country Code:";
            // 
            // internationalDialPrefixLabel
            // 
            this.internationalDialPrefixLabel.AutoSize = true;
            this.internationalDialPrefixLabel.Location = new System.Drawing.Point(8, 75);
            this.internationalDialPrefixLabel.Name = "internationalDialPrefixLabel";
            this.internationalDialPrefixLabel.Size = new System.Drawing.Size(204, 13);
            this.internationalDialPrefixLabel.TabIndex = 4;
            this.internationalDialPrefixLabel.Text = "International Dial Prefix (e.g. 00, 0011):";
            // 
            // nationalSpecialNumberPrefixLabel
            // 
            this.nationalSpecialNumberPrefixLabel.AutoSize = true;
            this.nationalSpecialNumberPrefixLabel.Location = new System.Drawing.Point(8, 99);
            this.nationalSpecialNumberPrefixLabel.Name = "nationalSpecialNumberPrefixLabel";
            this.nationalSpecialNumberPrefixLabel.Size = new System.Drawing.Size(206, 13);
            this.nationalSpecialNumberPrefixLabel.TabIndex = 6;
            this.nationalSpecialNumberPrefixLabel.Text = "National/Special Number Prefix (e.g. 1):";
            // 
            // outboundPrefixLabel
            // 
            this.outboundPrefixLabel.AutoSize = true;
            this.outboundPrefixLabel.Location = new System.Drawing.Point(8, 27);
            this.outboundPrefixLabel.Name = "outboundPrefixLabel";
            this.outboundPrefixLabel.Size = new System.Drawing.Size(168, 13);
            this.outboundPrefixLabel.TabIndex = 0;
            this.outboundPrefixLabel.Text = "Outbound Dial Prefix (e.g. 9, 0):";
            // 
            // aboutButton
            // 
            this.aboutButton.Location = new System.Drawing.Point(8, 344);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Size = new System.Drawing.Size(75, 23);
            this.aboutButton.TabIndex = 4;
            this.aboutButton.Text = "About";
            this.aboutButton.UseVisualStyleBackColor = true;
            this.aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(984, 376);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.diallingGroupBox);
            this.Controls.Add(this.ipPhoneGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Outlook Click to Dial Options";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.ipPhoneGroupBox.ResumeLayout(false);
            this.ipPhoneGroupBox.PerformLayout();
            this.diallingGroupBox.ResumeLayout(false);
            this.diallingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
