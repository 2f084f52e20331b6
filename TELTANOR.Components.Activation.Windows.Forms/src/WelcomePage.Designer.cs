using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
    partial class WelcomePage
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TELTANOR.Components.Windows.Forms.Link link1 = new TELTANOR.Components.Windows.Forms.Link();
            TELTANOR.Components.Windows.Forms.Link link2 = new TELTANOR.Components.Windows.Forms.Link();
            TELTANOR.Components.Windows.Forms.Link link3 = new TELTANOR.Components.Windows.Forms.Link();
            TELTANOR.Components.Windows.Forms.Link link4 = new TELTANOR.Components.Windows.Forms.Link();
            this.trialLabel = new System.Windows.Forms.Label();
            this.activationOptionsLabel = new System.Windows.Forms.Label();
            this.purchaseInternetRadioButton = new System.Windows.Forms.RadioButton();
            this.alreadyPurchasedRadioButton = new System.Windows.Forms.RadioButton();
            this.moreInformationLabel = new System.Windows.Forms.Label();
            this.daysRemainingProgressBar = new System.Windows.Forms.ProgressBar();
            this.daysRemainingLabel = new System.Windows.Forms.Label();
            this.trialRadioButton = new System.Windows.Forms.RadioButton();
            this.extendTrialRadioButton = new System.Windows.Forms.RadioButton();
            this.activationFaqExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            this.expiredTipLabel = new TELTANOR.Components.Windows.Forms.TipLabel();
            this.controlMnemonicProvider = new TELTANOR.Components.Windows.Forms.ControlMnemonicProvider(this.components);
            this.contactUsExtendedLinkLabel = new TELTANOR.Components.Windows.Forms.ExtendedLinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.controlMnemonicProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // trialLabel
            // 
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.trialLabel, true);
            this.trialLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trialLabel.Location = new System.Drawing.Point(16, 16);
            this.trialLabel.Name = "trialLabel";
            this.trialLabel.Size = new System.Drawing.Size(616, 32);
            this.trialLabel.TabIndex = 0;
            this.trialLabel.Text = "{0} is free for 30 days. During this trial period, the software is fully functiona" +
                "l, however you will see this dialog at startup. You must purchase and activate t" +
                "he product to continue using it.";
            // 
            // activationOptionsLabel
            // 
            this.activationOptionsLabel.AutoSize = true;
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.activationOptionsLabel, true);
            this.activationOptionsLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.activationOptionsLabel.Location = new System.Drawing.Point(16, 144);
            this.activationOptionsLabel.Name = "activationOptionsLabel";
            this.activationOptionsLabel.Size = new System.Drawing.Size(110, 15);
            this.activationOptionsLabel.TabIndex = 3;
            this.activationOptionsLabel.Text = "Activation Options";
            // 
            // purchaseInternetRadioButton
            // 
            this.purchaseInternetRadioButton.Checked = true;
            this.purchaseInternetRadioButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.purchaseInternetRadioButton.Location = new System.Drawing.Point(32, 168);
            this.purchaseInternetRadioButton.Name = "purchaseInternetRadioButton";
            this.purchaseInternetRadioButton.Size = new System.Drawing.Size(600, 24);
            this.purchaseInternetRadioButton.TabIndex = 4;
            this.purchaseInternetRadioButton.TabStop = true;
            this.purchaseInternetRadioButton.Text = "I would like to &purchase now at the Northwind Trading Partners secure online sto" +
                "re.";
            // 
            // alreadyPurchasedRadioButton
            // 
            this.alreadyPurchasedRadioButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.alreadyPurchasedRadioButton.Location = new System.Drawing.Point(32, 192);
            this.alreadyPurchasedRadioButton.Name = "alreadyPurchasedRadioButton";
            this.alreadyPurchasedRadioButton.Size = new System.Drawing.Size(600, 24);
            this.alreadyPurchasedRadioButton.TabIndex = 5;
            this.alreadyPurchasedRadioButton.Text = "I have &already purchased and would like to enter my Activation Code now.";
            // 
            // moreInformationLabel
            // 
            this.moreInformationLabel.AutoSize = true;
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.moreInformationLabel, true);
            this.moreInformationLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moreInformationLabel.Location = new System.Drawing.Point(16, 272);
            this.moreInformationLabel.Name = "moreInformationLabel";
            this.moreInformationLabel.Size = new System.Drawing.Size(107, 15);
            this.moreInformationLabel.TabIndex = 8;
            this.moreInformationLabel.Text = "More Information";
            // 
            // daysRemainingProgressBar
            // 
            this.daysRemainingProgressBar.Location = new System.Drawing.Point(136, 328);
            this.daysRemainingProgressBar.Maximum = 30;
            this.daysRemainingProgressBar.Name = "daysRemainingProgressBar";
            this.daysRemainingProgressBar.Size = new System.Drawing.Size(504, 23);
            this.daysRemainingProgressBar.TabIndex = 11;
            this.daysRemainingProgressBar.Value = 30;
            // 
            // daysRemainingLabel
            // 
            this.daysRemainingLabel.AutoSize = true;
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.daysRemainingLabel, true);
            this.daysRemainingLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.daysRemainingLabel.Location = new System.Drawing.Point(16, 331);
            this.daysRemainingLabel.Name = "daysRemainingLabel";
            this.daysRemainingLabel.Size = new System.Drawing.Size(100, 13);
            this.daysRemainingLabel.TabIndex = 10;
            this.daysRemainingLabel.Text = "{0} days remaining";
            // 
            // trialRadioButton
            // 
            this.trialRadioButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trialRadioButton.Location = new System.Drawing.Point(32, 240);
            this.trialRadioButton.Name = "trialRadioButton";
            this.trialRadioButton.Size = new System.Drawing.Size(600, 24);
            this.trialRadioButton.TabIndex = 7;
            this.trialRadioButton.Text = "I would like to &trial the product.";
            // 
            // extendTrialRadioButton
            // 
            this.extendTrialRadioButton.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.extendTrialRadioButton.Location = new System.Drawing.Point(32, 216);
            this.extendTrialRadioButton.Name = "extendTrialRadioButton";
            this.extendTrialRadioButton.Size = new System.Drawing.Size(600, 24);
            this.extendTrialRadioButton.TabIndex = 6;
            this.extendTrialRadioButton.Text = "I would like to view my Request Code, or enter a Trial &Extension code.";
            // 
            // activationFaqExtendedLinkLabel
            // 
            this.activationFaqExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            link1.LinkArea = new System.Windows.Forms.LinkArea(169, 14);
            this.activationFaqExtendedLinkLabel.Links.Add(link1);
            this.activationFaqExtendedLinkLabel.Location = new System.Drawing.Point(18, 56);
            this.activationFaqExtendedLinkLabel.Name = "activationFaqExtendedLinkLabel";
            this.activationFaqExtendedLinkLabel.Size = new System.Drawing.Size(614, 32);
            this.activationFaqExtendedLinkLabel.TabIndex = 1;
            this.activationFaqExtendedLinkLabel.Text = "When you purchase, you will receive an Activation code, which will remove the 30-" +
                "day limit and convert the software into the full version. For more information," +
                " see our Activation FAQ.";
            this.activationFaqExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.activationFaqExtendedLinkLabel_LinkClicked);
            // 
            // reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel
            // 
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel, true);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            link2.LinkArea = new System.Windows.Forms.LinkArea(11, 17);
            link3.LinkArea = new System.Windows.Forms.LinkArea(97, 14);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Links.Add(link2);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Links.Add(link3);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Location = new System.Drawing.Point(18, 296);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Name = "reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel";
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Size = new System.Drawing.Size(614, 16);
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.TabIndex = 9;
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.Text = "Review the License Agreement you accepted during installation, or the Northwind Tra" +
                "ding Partners Privacy Policy.";
            this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel_LinkClicked);
            // 
            // expiredTipLabel
            // 
            this.expiredTipLabel.BackColor = System.Drawing.Color.LightYellow;
            this.controlMnemonicProvider.SetExcludeAutoMnemonics(this.expiredTipLabel, true);
            this.expiredTipLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.expiredTipLabel.ImageType = TELTANOR.Components.Windows.Forms.TipLabelImageType.Information;
            this.expiredTipLabel.Location = new System.Drawing.Point(16, 368);
            this.expiredTipLabel.Name = "expiredTipLabel";
            this.expiredTipLabel.Size = new System.Drawing.Size(624, 32);
            this.expiredTipLabel.TabIndex = 12;
            this.expiredTipLabel.Text = "The 30 day trial period has expired. You must activate this product to continue u" +
                "sing it.";
            // 
            // contactUsExtendedLinkLabel
            // 
            this.contactUsExtendedLinkLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            link4.LinkArea = new System.Windows.Forms.LinkArea(128, 10);
            this.contactUsExtendedLinkLabel.Links.Add(link4);
            this.contactUsExtendedLinkLabel.Location = new System.Drawing.Point(16, 96);
            this.contactUsExtendedLinkLabel.Name = "contactUsExtendedLinkLabel";
            this.contactUsExtendedLinkLabel.Size = new System.Drawing.Size(614, 32);
            this.contactUsExtendedLinkLabel.TabIndex = 2;
            this.contactUsExtendedLinkLabel.Text = "For assistance with activation or to request an extension of your trial, select t" +
                "he option below to view your Request Code, and Contact Us with your Request Cod" +
                "e.";
            this.contactUsExtendedLinkLabel.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.contactUsExtendedLinkLabel_LinkClicked);
            // 
            // WelcomePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contactUsExtendedLinkLabel);
            this.Controls.Add(this.activationFaqExtendedLinkLabel);
            this.Controls.Add(this.extendTrialRadioButton);
            this.Controls.Add(this.trialRadioButton);
            this.Controls.Add(this.daysRemainingLabel);
            this.Controls.Add(this.daysRemainingProgressBar);
            this.Controls.Add(this.reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel);
            this.Controls.Add(this.moreInformationLabel);
            this.Controls.Add(this.alreadyPurchasedRadioButton);
            this.Controls.Add(this.purchaseInternetRadioButton);
            this.Controls.Add(this.activationOptionsLabel);
            this.Controls.Add(this.trialLabel);
            this.Controls.Add(this.expiredTipLabel);
            this.Name = "WelcomePage";
            this.Size = new System.Drawing.Size(656, 408);
            this.controlMnemonicProvider.SetUseAutoMnemonics(this, true);
            ((System.ComponentModel.ISupportInitialize)(this.controlMnemonicProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TELTANOR.Components.Windows.Forms.TipLabel expiredTipLabel;
        private System.Windows.Forms.Label trialLabel;
        private System.Windows.Forms.RadioButton purchaseInternetRadioButton;
        private System.Windows.Forms.RadioButton alreadyPurchasedRadioButton;
        private System.Windows.Forms.Label moreInformationLabel;
        private TELTANOR.Components.Windows.Forms.ExtendedLinkLabel reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel;
        private System.Windows.Forms.Label daysRemainingLabel;
        private System.Windows.Forms.ProgressBar daysRemainingProgressBar;
        private TELTANOR.Components.Windows.Forms.ExtendedLinkLabel activationFaqExtendedLinkLabel;
        private System.Windows.Forms.RadioButton trialRadioButton;
        private TELTANOR.Components.Windows.Forms.ControlMnemonicProvider controlMnemonicProvider;
        private System.Windows.Forms.Label activationOptionsLabel;
        private System.Windows.Forms.RadioButton extendTrialRadioButton;
        private TELTANOR.Components.Windows.Forms.ExtendedLinkLabel contactUsExtendedLinkLabel;
    }
}
