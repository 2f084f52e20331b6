namespace TELTANOR.OutlookClickToDial.Windows.Forms
{
	partial class OptionsForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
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
            this.dialingGroupBox = new System.Windows.Forms.GroupBox();
            this.lineCheckBox = new System.Windows.Forms.CheckBox();
            this.lineNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.dialAsLabel = new System.Windows.Forms.Label();
            this.testResultLabel = new System.Windows.Forms.Label();
            this.testButton = new System.Windows.Forms.Button();
            this.testTextBox = new TELTANOR.OutlookClickToDial.Windows.Forms.PhoneNumberTextBox();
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
            this.protocolHandlersGroupBox = new System.Windows.Forms.GroupBox();
            this.tipLabel = new TELTANOR.Components.Windows.Forms.TipLabel();
            this.automaticallyLaunchCheckBox = new System.Windows.Forms.CheckBox();
            this.calltoProtocolLabel = new System.Windows.Forms.Label();
            this.telProtocolLabel = new System.Windows.Forms.Label();
            this.calltoProtocolComboBox = new System.Windows.Forms.ComboBox();
            this.telProtocolComboBox = new System.Windows.Forms.ComboBox();
            this.ipPhoneGroupBox.SuspendLayout();
            this.dialingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineNumericUpDown)).BeginInit();
            this.protocolHandlersGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // trunkPrefixLabel
            // 
            this.trunkPrefixLabel.AutoSize = true;
            this.trunkPrefixLabel.Location = new System.Drawing.Point(8, 123);
            this.trunkPrefixLabel.Name = "trunkPrefixLabel";
            this.trunkPrefixLabel.Size = new System.Drawing.Size(106, 13);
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
            this.okButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.okButton.Location = new System.Drawing.Point(816, 488);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.Location = new System.Drawing.Point(896, 488);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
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
            this.ipPhoneGroupBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.enableE164CheckBox.Size = new System.Drawing.Size(312, 17);
            this.enableE164CheckBox.TabIndex = 15;
            this.enableE164CheckBox.Text = "Enable E.164 dialing for numbers stored in E.164 format";
            this.enableE164CheckBox.UseVisualStyleBackColor = true;
            // 
            // dialingGroupBox
            // 
            this.dialingGroupBox.Controls.Add(this.lineCheckBox);
            this.dialingGroupBox.Controls.Add(this.lineNumericUpDown);
            this.dialingGroupBox.Controls.Add(this.dialAsLabel);
            this.dialingGroupBox.Controls.Add(this.testResultLabel);
            this.dialingGroupBox.Controls.Add(this.testButton);
            this.dialingGroupBox.Controls.Add(this.testTextBox);
            this.dialingGroupBox.Controls.Add(this.testLabel);
            this.dialingGroupBox.Controls.Add(this.removeHomeAreaCodeButton);
            this.dialingGroupBox.Controls.Add(this.addHomeAreaCodeButton);
            this.dialingGroupBox.Controls.Add(this.homeAreaCodesListBox);
            this.dialingGroupBox.Controls.Add(this.prependHomeAreaCodeCheckBox);
            this.dialingGroupBox.Controls.Add(this.prependHomeCountryCodeCheckBox);
            this.dialingGroupBox.Controls.Add(this.homeAreaCodeNumberBox);
            this.dialingGroupBox.Controls.Add(this.internationalDialPrefixNumberBox);
            this.dialingGroupBox.Controls.Add(this.nationalSpecialNumberPrefixTextBox);
            this.dialingGroupBox.Controls.Add(this.trunkPrefixNumberBox);
            this.dialingGroupBox.Controls.Add(this.homeCountryCodeNumberBox);
            this.dialingGroupBox.Controls.Add(this.outboundDialPrefixNumberBox);
            this.dialingGroupBox.Controls.Add(this.enableE164CheckBox);
            this.dialingGroupBox.Controls.Add(this.homeAreaCodeLabel);
            this.dialingGroupBox.Controls.Add(this.homeCountryCodeLabel);
            this.dialingGroupBox.Controls.Add(this.internationalDialPrefixLabel);
            this.dialingGroupBox.Controls.Add(this.nationalSpecialNumberPrefixLabel);
            this.dialingGroupBox.Controls.Add(this.outboundPrefixLabel);
            this.dialingGroupBox.Controls.Add(this.trunkPrefixLabel);
            this.dialingGroupBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dialingGroupBox.Location = new System.Drawing.Point(472, 8);
            this.dialingGroupBox.Name = "dialingGroupBox";
            this.dialingGroupBox.Size = new System.Drawing.Size(504, 328);
            this.dialingGroupBox.TabIndex = 1;
            this.dialingGroupBox.TabStop = false;
            this.dialingGroupBox.Text = "Dialing";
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
            this.testLabel.Size = new System.Drawing.Size(100, 13);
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
            this.aboutButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.aboutButton.Location = new System.Drawing.Point(8, 488);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Size = new System.Drawing.Size(75, 23);
            this.aboutButton.TabIndex = 5;
            this.aboutButton.Text = "About";
            this.aboutButton.UseVisualStyleBackColor = true;
            this.aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
            // 
            // protocolHandlersGroupBox
            // 
            this.protocolHandlersGroupBox.Controls.Add(this.tipLabel);
            this.protocolHandlersGroupBox.Controls.Add(this.automaticallyLaunchCheckBox);
            this.protocolHandlersGroupBox.Controls.Add(this.calltoProtocolLabel);
            this.protocolHandlersGroupBox.Controls.Add(this.telProtocolLabel);
            this.protocolHandlersGroupBox.Controls.Add(this.calltoProtocolComboBox);
            this.protocolHandlersGroupBox.Controls.Add(this.telProtocolComboBox);
            this.protocolHandlersGroupBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.protocolHandlersGroupBox.Location = new System.Drawing.Point(8, 344);
            this.protocolHandlersGroupBox.Name = "protocolHandlersGroupBox";
            this.protocolHandlersGroupBox.Size = new System.Drawing.Size(968, 136);
            this.protocolHandlersGroupBox.TabIndex = 2;
            this.protocolHandlersGroupBox.TabStop = false;
            this.protocolHandlersGroupBox.Text = "Startup / Protocol Handlers";
            // 
            // tipLabel
            // 
            this.tipLabel.BackColor = System.Drawing.Color.LightYellow;
            this.tipLabel.Location = new System.Drawing.Point(8, 80);
            this.tipLabel.Name = "tipLabel";
            this.tipLabel.Size = new System.Drawing.Size(952, 48);
            this.tipLabel.TabIndex = 5;
            this.tipLabel.Text = resources.GetString("tipLabel.Text");
            // 
            // automaticallyLaunchCheckBox
            // 
            this.automaticallyLaunchCheckBox.AutoSize = true;
            this.automaticallyLaunchCheckBox.Location = new System.Drawing.Point(472, 27);
            this.automaticallyLaunchCheckBox.Name = "automaticallyLaunchCheckBox";
            this.automaticallyLaunchCheckBox.Size = new System.Drawing.Size(417, 17);
            this.automaticallyLaunchCheckBox.TabIndex = 4;
            this.automaticallyLaunchCheckBox.Text = "Automatically launch Outlook Click to Dial in the background when I log on";
            this.automaticallyLaunchCheckBox.UseVisualStyleBackColor = true;
            // 
            // calltoProtocolLabel
            // 
            this.calltoProtocolLabel.AutoSize = true;
            this.calltoProtocolLabel.Location = new System.Drawing.Point(8, 51);
            this.calltoProtocolLabel.Name = "calltoProtocolLabel";
            this.calltoProtocolLabel.Size = new System.Drawing.Size(87, 13);
            this.calltoProtocolLabel.TabIndex = 2;
            this.calltoProtocolLabel.Text = "callto: Protocol:";
            // 
            // telProtocolLabel
            // 
            this.telProtocolLabel.AutoSize = true;
            this.telProtocolLabel.Location = new System.Drawing.Point(8, 27);
            this.telProtocolLabel.Name = "telProtocolLabel";
            this.telProtocolLabel.Size = new System.Drawing.Size(72, 13);
            this.telProtocolLabel.TabIndex = 0;
            this.telProtocolLabel.Text = "tel: Protocol:";
            // 
            // calltoProtocolComboBox
            // 
            this.calltoProtocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.calltoProtocolComboBox.FormattingEnabled = true;
            this.calltoProtocolComboBox.Location = new System.Drawing.Point(208, 48);
            this.calltoProtocolComboBox.Name = "calltoProtocolComboBox";
            this.calltoProtocolComboBox.Size = new System.Drawing.Size(232, 21);
            this.calltoProtocolComboBox.TabIndex = 3;
            // 
            // telProtocolComboBox
            // 
            this.telProtocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.telProtocolComboBox.FormattingEnabled = true;
            this.telProtocolComboBox.Location = new System.Drawing.Point(208, 24);
            this.telProtocolComboBox.Name = "telProtocolComboBox";
            this.telProtocolComboBox.Size = new System.Drawing.Size(232, 21);
            this.telProtocolComboBox.TabIndex = 1;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(984, 520);
            this.Controls.Add(this.protocolHandlersGroupBox);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.dialingGroupBox);
            this.Controls.Add(this.ipPhoneGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Outlook Click to Dial Options";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.ipPhoneGroupBox.ResumeLayout(false);
            this.ipPhoneGroupBox.PerformLayout();
            this.dialingGroupBox.ResumeLayout(false);
            this.dialingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lineNumericUpDown)).EndInit();
            this.protocolHandlersGroupBox.ResumeLayout(false);
            this.protocolHandlersGroupBox.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        System.Windows.Forms.Label trunkPrefixLabel;
        System.Windows.Forms.Label cmeHostnameLabel;
        System.Windows.Forms.Label cmeXmlUsernameLabel;
        System.Windows.Forms.Label cmeXmlPasswordLabel;
        System.Windows.Forms.Label ipPhoneMacAddressLabel;
        System.Windows.Forms.Label ipPhoneUsernameLabel;
        System.Windows.Forms.Label ipPhonePasswordLabel;
        System.Windows.Forms.TextBox cmeHostnameTextBox;
        System.Windows.Forms.TextBox cmeXmlUsernameTextBox;
        System.Windows.Forms.TextBox cmeXmlPasswordTextBox;
        System.Windows.Forms.TextBox ipPhoneMacAddressTextBox;
        System.Windows.Forms.TextBox ipPhoneUsernameTextBox;
        System.Windows.Forms.TextBox ipPhonePasswordTextBox;
        System.Windows.Forms.Button okButton;
        System.Windows.Forms.Button cancelButton;
        System.Windows.Forms.GroupBox ipPhoneGroupBox;
        System.Windows.Forms.CheckBox enableE164CheckBox;
        System.Windows.Forms.GroupBox dialingGroupBox;
        System.Windows.Forms.Label homeCountryCodeLabel;
        System.Windows.Forms.Label outboundPrefixLabel;
        System.Windows.Forms.Label homeAreaCodeLabel;
        System.Windows.Forms.Label internationalDialPrefixLabel;
        TELTANOR.Components.Windows.Forms.NumberBox homeAreaCodeNumberBox;
        TELTANOR.Components.Windows.Forms.NumberBox internationalDialPrefixNumberBox;
        TELTANOR.Components.Windows.Forms.NumberBox trunkPrefixNumberBox;
        TELTANOR.Components.Windows.Forms.NumberBox homeCountryCodeNumberBox;
        TELTANOR.Components.Windows.Forms.NumberBox outboundDialPrefixNumberBox;
        System.Windows.Forms.Label ipPhoneHostnameLabel;
        System.Windows.Forms.TextBox ipPhoneHostnameTextBox;
        System.Windows.Forms.RadioButton connectDirectlyToIPPhoneRadioButton;
        System.Windows.Forms.RadioButton lookupIPAddressRadioButton;
        System.Windows.Forms.Button testCmeConnectionButton;
        System.Windows.Forms.Button testIPPhoneConnectionButton;
        TELTANOR.Components.Windows.Forms.NumberBox nationalSpecialNumberPrefixTextBox;
        System.Windows.Forms.Label nationalSpecialNumberPrefixLabel;
        System.Windows.Forms.Button aboutButton;
        System.Windows.Forms.CheckBox prependHomeCountryCodeCheckBox;
        System.Windows.Forms.ListBox homeAreaCodesListBox;
        System.Windows.Forms.Button addHomeAreaCodeButton;
        System.Windows.Forms.Button removeHomeAreaCodeButton;
        System.Windows.Forms.CheckBox prependHomeAreaCodeCheckBox;
        System.Windows.Forms.Button testButton;
        PhoneNumberTextBox testTextBox;
        System.Windows.Forms.Label testLabel;
        System.Windows.Forms.Label dialAsLabel;
        System.Windows.Forms.Label testResultLabel;
        System.Windows.Forms.CheckBox lineCheckBox;
        System.Windows.Forms.NumericUpDown lineNumericUpDown;
        System.Windows.Forms.GroupBox protocolHandlersGroupBox;
        System.Windows.Forms.ComboBox telProtocolComboBox;
        System.Windows.Forms.ComboBox calltoProtocolComboBox;
        System.Windows.Forms.Label telProtocolLabel;
        System.Windows.Forms.Label calltoProtocolLabel;
        System.Windows.Forms.CheckBox automaticallyLaunchCheckBox;
        private TELTANOR.Components.Windows.Forms.TipLabel tipLabel;
    }
}
