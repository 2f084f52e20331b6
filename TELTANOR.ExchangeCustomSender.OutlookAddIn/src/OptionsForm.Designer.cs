namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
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
			signaturesGroupBox = new System.Windows.Forms.GroupBox();
			associateSignatureCheckBox = new System.Windows.Forms.CheckBox();
			signatureLabel = new System.Windows.Forms.Label();
			signaturesAddressLabel = new System.Windows.Forms.Label();
			signatureComboBox = new System.Windows.Forms.ComboBox();
			signaturesAddressComboBox = new System.Windows.Forms.ComboBox();
			noSignaturesFoundTipLabel = new TELTANOR.Components.Windows.Forms.TipLabel();
			okButton = new System.Windows.Forms.Button();
			cancelButton = new System.Windows.Forms.Button();
			helpButton = new System.Windows.Forms.Button();
			defaultFromAddressGroupBox = new System.Windows.Forms.GroupBox();
			defaultFromAddressLabel = new System.Windows.Forms.Label();
			defaultFromAddressComboBox = new System.Windows.Forms.ComboBox();
			tabControl1 = new System.Windows.Forms.TabControl();
			addressesTabPage = new System.Windows.Forms.TabPage();
			meetingInvitationsTabPage = new System.Windows.Forms.TabPage();
			meetingInvitationsLabel = new System.Windows.Forms.Label();
			promptMeetingInvitationsCheckBox = new System.Windows.Forms.CheckBox();
			loggingTabPage = new System.Windows.Forms.TabPage();
			browseButton = new System.Windows.Forms.Button();
			logFileTextBox = new System.Windows.Forms.TextBox();
			logFileLabel = new System.Windows.Forms.Label();
			enableLoggingCheckBox = new System.Windows.Forms.CheckBox();
			aboutButton = new System.Windows.Forms.Button();
			signaturesGroupBox.SuspendLayout();
			defaultFromAddressGroupBox.SuspendLayout();
			tabControl1.SuspendLayout();
			addressesTabPage.SuspendLayout();
			meetingInvitationsTabPage.SuspendLayout();
			loggingTabPage.SuspendLayout();
			SuspendLayout();
			// 
			// signaturesGroupBox
			// 
			signaturesGroupBox.Controls.Add(associateSignatureCheckBox);
			signaturesGroupBox.Controls.Add(signatureLabel);
			signaturesGroupBox.Controls.Add(signaturesAddressLabel);
			signaturesGroupBox.Controls.Add(signatureComboBox);
			signaturesGroupBox.Controls.Add(signaturesAddressComboBox);
			signaturesGroupBox.Controls.Add(noSignaturesFoundTipLabel);
			signaturesGroupBox.Location = new System.Drawing.Point(8, 72);
			signaturesGroupBox.Name = "signaturesGroupBox";
			signaturesGroupBox.Size = new System.Drawing.Size(528, 120);
			signaturesGroupBox.TabIndex = 1;
			signaturesGroupBox.TabStop = false;
			signaturesGroupBox.Text = "Signatures";
			// 
			// associateSignatureCheckBox
			// 
			associateSignatureCheckBox.AutoSize = true;
			associateSignatureCheckBox.Location = new System.Drawing.Point(8, 64);
			associateSignatureCheckBox.Name = "associateSignatureCheckBox";
			associateSignatureCheckBox.Size = new System.Drawing.Size(227, 17);
			associateSignatureCheckBox.TabIndex = 2;
			associateSignatureCheckBox.Text = "Associate a Signature with this address";
			associateSignatureCheckBox.UseVisualStyleBackColor = true;
			associateSignatureCheckBox.CheckedChanged += new System.EventHandler(associateSignatureCheckBox_CheckedChanged);
			// 
			// signatureLabel
			// 
			signatureLabel.AutoSize = true;
			signatureLabel.Enabled = false;
			signatureLabel.Location = new System.Drawing.Point(24, 91);
			signatureLabel.Name = "signatureLabel";
			signatureLabel.Size = new System.Drawing.Size(60, 13);
			signatureLabel.TabIndex = 3;
			signatureLabel.Text = "Signature:";
			// 
			// signaturesAddressLabel
			// 
			signaturesAddressLabel.AutoSize = true;
			signaturesAddressLabel.Location = new System.Drawing.Point(8, 27);
			signaturesAddressLabel.Name = "signaturesAddressLabel";
			signaturesAddressLabel.Size = new System.Drawing.Size(51, 13);
			signaturesAddressLabel.TabIndex = 0;
			signaturesAddressLabel.Text = "Address:";
			// 
			// signatureComboBox
			// 
			signatureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			signatureComboBox.Enabled = false;
			signatureComboBox.FormattingEnabled = true;
			signatureComboBox.Location = new System.Drawing.Point(96, 88);
			signatureComboBox.Name = "signatureComboBox";
			signatureComboBox.Size = new System.Drawing.Size(304, 21);
			signatureComboBox.TabIndex = 4;
			signatureComboBox.SelectedIndexChanged += new System.EventHandler(signatureComboBox_SelectedIndexChanged);
			// 
			// signaturesAddressComboBox
			// 
			signaturesAddressComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			signaturesAddressComboBox.FormattingEnabled = true;
			signaturesAddressComboBox.Location = new System.Drawing.Point(72, 24);
			signaturesAddressComboBox.Name = "signaturesAddressComboBox";
			signaturesAddressComboBox.Size = new System.Drawing.Size(440, 21);
			signaturesAddressComboBox.TabIndex = 1;
			signaturesAddressComboBox.SelectedIndexChanged += new System.EventHandler(signaturesAddressComboBox_SelectedIndexChanged);
			// 
			// noSignaturesFoundTipLabel
			// 
			noSignaturesFoundTipLabel.BackColor = System.Drawing.Color.LightYellow;
			noSignaturesFoundTipLabel.Location = new System.Drawing.Point(8, 56);
			noSignaturesFoundTipLabel.Name = "noSignaturesFoundTipLabel";
			noSignaturesFoundTipLabel.Size = new System.Drawing.Size(504, 40);
			noSignaturesFoundTipLabel.TabIndex = 5;
			noSignaturesFoundTipLabel.Text = "No Outlook signatures were found. Create an Outlook signature by clicking the Sig" +
				"natures button on the ribbon and selecting Signatures from the drop down menu.";
			noSignaturesFoundTipLabel.Visible = false;
			// 
			// okButton
			// 
			okButton.Location = new System.Drawing.Point(320, 240);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 1;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new System.EventHandler(okButton_Click);
			// 
			// cancelButton
			// 
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(400, 240);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 2;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			helpButton.Location = new System.Drawing.Point(480, 240);
			helpButton.Name = "helpButton";
			helpButton.Size = new System.Drawing.Size(75, 23);
			helpButton.TabIndex = 3;
			helpButton.Text = "Help";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new System.EventHandler(helpButton_Click);
			// 
			// defaultFromAddressGroupBox
			// 
			defaultFromAddressGroupBox.Controls.Add(defaultFromAddressLabel);
			defaultFromAddressGroupBox.Controls.Add(defaultFromAddressComboBox);
			defaultFromAddressGroupBox.Location = new System.Drawing.Point(8, 8);
			defaultFromAddressGroupBox.Name = "defaultFromAddressGroupBox";
			defaultFromAddressGroupBox.Size = new System.Drawing.Size(528, 56);
			defaultFromAddressGroupBox.TabIndex = 0;
			defaultFromAddressGroupBox.TabStop = false;
			defaultFromAddressGroupBox.Text = "Default From Address";
			// 
			// defaultFromAddressLabel
			// 
			defaultFromAddressLabel.AutoSize = true;
			defaultFromAddressLabel.Location = new System.Drawing.Point(8, 27);
			defaultFromAddressLabel.Name = "defaultFromAddressLabel";
			defaultFromAddressLabel.Size = new System.Drawing.Size(51, 13);
			defaultFromAddressLabel.TabIndex = 0;
			defaultFromAddressLabel.Text = "Address:";
			// 
			// defaultFromAddressComboBox
			// 
			defaultFromAddressComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			defaultFromAddressComboBox.FormattingEnabled = true;
			defaultFromAddressComboBox.Location = new System.Drawing.Point(72, 24);
			defaultFromAddressComboBox.Name = "defaultFromAddressComboBox";
			defaultFromAddressComboBox.Size = new System.Drawing.Size(440, 21);
			defaultFromAddressComboBox.TabIndex = 1;
			// 
			// tabControl1
			// 
			tabControl1.Controls.Add(addressesTabPage);
			tabControl1.Controls.Add(meetingInvitationsTabPage);
			tabControl1.Controls.Add(loggingTabPage);
			tabControl1.Location = new System.Drawing.Point(8, 8);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(552, 224);
			tabControl1.TabIndex = 0;
			// 
			// addressesTabPage
			// 
			addressesTabPage.Controls.Add(defaultFromAddressGroupBox);
			addressesTabPage.Controls.Add(signaturesGroupBox);
			addressesTabPage.Location = new System.Drawing.Point(4, 22);
			addressesTabPage.Name = "addressesTabPage";
			addressesTabPage.Padding = new System.Windows.Forms.Padding(3);
			addressesTabPage.Size = new System.Drawing.Size(544, 198);
			addressesTabPage.TabIndex = 0;
			addressesTabPage.Text = "Addresses";
			addressesTabPage.UseVisualStyleBackColor = true;
			// 
			// meetingInvitationsTabPage
			// 
			meetingInvitationsTabPage.Controls.Add(meetingInvitationsLabel);
			meetingInvitationsTabPage.Controls.Add(promptMeetingInvitationsCheckBox);
			meetingInvitationsTabPage.Location = new System.Drawing.Point(4, 22);
			meetingInvitationsTabPage.Name = "meetingInvitationsTabPage";
			meetingInvitationsTabPage.Padding = new System.Windows.Forms.Padding(3);
			meetingInvitationsTabPage.Size = new System.Drawing.Size(544, 198);
			meetingInvitationsTabPage.TabIndex = 2;
			meetingInvitationsTabPage.Text = "Meeting Invitations";
			meetingInvitationsTabPage.UseVisualStyleBackColor = true;
			// 
			// meetingInvitationsLabel
			// 
			meetingInvitationsLabel.AutoSize = true;
			meetingInvitationsLabel.Location = new System.Drawing.Point(8, 48);
			meetingInvitationsLabel.Name = "meetingInvitationsLabel";
			meetingInvitationsLabel.Size = new System.Drawing.Size(523, 52);
			meetingInvitationsLabel.TabIndex = 1;
			meetingInvitationsLabel.Text = resources.GetString("meetingInvitationsLabel.Text");
			// 
			// promptMeetingInvitationsCheckBox
			// 
			promptMeetingInvitationsCheckBox.AutoSize = true;
			promptMeetingInvitationsCheckBox.Location = new System.Drawing.Point(8, 16);
			promptMeetingInvitationsCheckBox.Name = "promptMeetingInvitationsCheckBox";
			promptMeetingInvitationsCheckBox.Size = new System.Drawing.Size(510, 17);
			promptMeetingInvitationsCheckBox.TabIndex = 0;
			promptMeetingInvitationsCheckBox.Text = "Prompt when responding to meeting invitations, if the original address cannot be " +
				"determined";
			promptMeetingInvitationsCheckBox.UseVisualStyleBackColor = true;
			// 
			// loggingTabPage
			// 
			loggingTabPage.Controls.Add(browseButton);
			loggingTabPage.Controls.Add(logFileTextBox);
			loggingTabPage.Controls.Add(logFileLabel);
			loggingTabPage.Controls.Add(enableLoggingCheckBox);
			loggingTabPage.Location = new System.Drawing.Point(4, 22);
			loggingTabPage.Name = "loggingTabPage";
			loggingTabPage.Padding = new System.Windows.Forms.Padding(3);
			loggingTabPage.Size = new System.Drawing.Size(544, 198);
			loggingTabPage.TabIndex = 1;
			loggingTabPage.Text = "Logging";
			loggingTabPage.UseVisualStyleBackColor = true;
			// 
			// browseButton
			// 
			browseButton.Enabled = false;
			browseButton.Location = new System.Drawing.Point(456, 40);
			browseButton.Name = "browseButton";
			browseButton.Size = new System.Drawing.Size(75, 23);
			browseButton.TabIndex = 3;
			browseButton.Text = "Browse...";
			browseButton.UseVisualStyleBackColor = true;
			browseButton.Click += new System.EventHandler(browseButton_Click);
			// 
			// logFileTextBox
			// 
			logFileTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
			logFileTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			logFileTextBox.Enabled = false;
			logFileTextBox.Location = new System.Drawing.Point(80, 40);
			logFileTextBox.Name = "logFileTextBox";
			logFileTextBox.Size = new System.Drawing.Size(368, 22);
			logFileTextBox.TabIndex = 2;
			// 
			// logFileLabel
			// 
			logFileLabel.AutoSize = true;
			logFileLabel.Enabled = false;
			logFileLabel.Location = new System.Drawing.Point(24, 43);
			logFileLabel.Name = "logFileLabel";
			logFileLabel.Size = new System.Drawing.Size(50, 13);
			logFileLabel.TabIndex = 1;
			logFileLabel.Text = "Log File:";
			// 
			// enableLoggingCheckBox
			// 
			enableLoggingCheckBox.AutoSize = true;
			enableLoggingCheckBox.Location = new System.Drawing.Point(8, 16);
			enableLoggingCheckBox.Name = "enableLoggingCheckBox";
			enableLoggingCheckBox.Size = new System.Drawing.Size(107, 17);
			enableLoggingCheckBox.TabIndex = 0;
			enableLoggingCheckBox.Text = "Enable Logging";
			enableLoggingCheckBox.UseVisualStyleBackColor = true;
			enableLoggingCheckBox.CheckedChanged += new System.EventHandler(enableLoggingCheckBox_CheckedChanged);
			// 
			// aboutButton
			// 
			aboutButton.Location = new System.Drawing.Point(8, 240);
			aboutButton.Name = "aboutButton";
			aboutButton.Size = new System.Drawing.Size(75, 23);
			aboutButton.TabIndex = 4;
			aboutButton.Text = "About";
			aboutButton.UseVisualStyleBackColor = true;
			aboutButton.Click += new System.EventHandler(aboutButton_Click);
			// 
			// OptionsForm
			// 
			AcceptButton = okButton;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new System.Drawing.Size(568, 272);
			Controls.Add(aboutButton);
			Controls.Add(tabControl1);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OptionsForm";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Exchange Custom Sender Options";
			Load += new System.EventHandler(OptionsForm_Load);
			signaturesGroupBox.ResumeLayout(false);
			signaturesGroupBox.PerformLayout();
			defaultFromAddressGroupBox.ResumeLayout(false);
			defaultFromAddressGroupBox.PerformLayout();
			tabControl1.ResumeLayout(false);
			addressesTabPage.ResumeLayout(false);
			meetingInvitationsTabPage.ResumeLayout(false);
			meetingInvitationsTabPage.PerformLayout();
			loggingTabPage.ResumeLayout(false);
			loggingTabPage.PerformLayout();
			ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox signaturesGroupBox;
		private System.Windows.Forms.Label signaturesAddressLabel;
		private System.Windows.Forms.ComboBox signaturesAddressComboBox;
		private System.Windows.Forms.CheckBox associateSignatureCheckBox;
		private System.Windows.Forms.Label signatureLabel;
		private System.Windows.Forms.ComboBox signatureComboBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.GroupBox defaultFromAddressGroupBox;
		private System.Windows.Forms.Label defaultFromAddressLabel;
		private System.Windows.Forms.ComboBox defaultFromAddressComboBox;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage addressesTabPage;
		private System.Windows.Forms.TabPage loggingTabPage;
		private System.Windows.Forms.CheckBox enableLoggingCheckBox;
		private System.Windows.Forms.TextBox logFileTextBox;
		private System.Windows.Forms.Label logFileLabel;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Button aboutButton;
		private TELTANOR.Components.Windows.Forms.TipLabel noSignaturesFoundTipLabel;
		private System.Windows.Forms.TabPage meetingInvitationsTabPage;
		private System.Windows.Forms.Label meetingInvitationsLabel;
		private System.Windows.Forms.CheckBox promptMeetingInvitationsCheckBox;
    }
}
