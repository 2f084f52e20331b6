/*
 * A wizard page for choosing how to proceed with activation: buy online, enter an activation code,
 * view a request code or enter an extension, or keep using the trial. InitializePage fills the
 * designer's {0} placeholders with the product name and days remaining, then picks the default
 * choice from whether trial days remain. Next acts on the chosen option and reports whether the
 * wizard may advance. The link labels open web pages or the license agreement dialog.
 */
using System.Windows.Forms;

namespace TELTANOR.Components.Activation.Windows.Forms
{
    internal partial class WelcomePage : ActivationWizardPage
    {
        public WelcomePage()
        {
            InitializeComponent();
        }

        public bool ExtendTrial
        {
            get
            {
                return extendTrialRadioButton.Checked;
            }
        }

        public void InitializePage()
        {
            // Formats the designer text in place, replacing its {0} with the product name.
            trialLabel.Text = string.Format(trialLabel.Text, AppInformation.ProductName);

            var activationService = ParentWizard.ActivationService;
            var daysRemaining = activationService.ActivationProduct.DaysRemaining;

            daysRemainingLabel.Text = string.Format(daysRemainingLabel.Text, daysRemaining);
            // ProgressBar throws ArgumentOutOfRangeException outside Minimum..Maximum, which the
            // designer sets to 0..30, so daysRemaining must be in that range (DaysRemaining keeps it there).
            daysRemainingProgressBar.Value = daysRemaining;

            // With days left, for example 12, the label reads "12 days remaining", the bar shows
            // 12 of 30, and the trial choice is preselected. At 0 the expired tip shows, the trial
            // choice is disabled and purchase is preselected instead.
            if (daysRemaining > 0)
            {
                expiredTipLabel.Visible = false;

                trialRadioButton.Enabled = true;
                trialRadioButton.Checked = true;

                ActiveControl = trialRadioButton;
            }
            else
            {
                expiredTipLabel.Visible = true;

                trialRadioButton.Enabled = false;
                purchaseInternetRadioButton.Checked = true;

                ActiveControl = purchaseInternetRadioButton;
            }
        }

        public bool Next()
        {
            // Only the purchase choice has a side effect here; the activation code and extension
            // choices just let the wizard advance.
            if (purchaseInternetRadioButton.Checked)
            {
                OpenOnlineStore();
                return true;
            }

            if (alreadyPurchasedRadioButton.Checked || extendTrialRadioButton.Checked)
            {
                return true;
            }

            // Reached when the trial choice is checked, so the caller gets false.
            return false;
        }

        private void OpenOnlineStore()
        {
            var productId = ParentWizard.ActivationService.ActivationProduct.ProductID;
            var url = string.Format("http://www.northwind.example/Shop/ViewCart.aspx?AddProductID={0}", productId);

            UIHelpers.OpenUrl(url);
        }

        private void activationFaqExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            var url = "http://www.northwind.example/Support/KB/Article.aspx?KBArticleID=165";
            UIHelpers.OpenUrl(url);
        }

        private void reviewLicenseAgreementPrivacyPolicyExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The link is identified by its text, so these strings must match the characters
            // covered by the designer's link areas on this label.
            if (e.LinkText == "License Agreement")
            {
                var licenseAgreementForm = new LicenseAgreementForm();
                licenseAgreementForm.ShowDialog(this);
            }
            else if (e.LinkText == "Privacy Policy")
            {
                var url = "http://www.northwind.example/AboutUs/PrivacyPolicy.aspx";
                UIHelpers.OpenUrl(url);
            }
        }

        private void contactUsExtendedLinkLabel_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            var url = "http://www.northwind.example/AboutUs/ContactUs.aspx";
            UIHelpers.OpenUrl(url);
        }
    }
}
