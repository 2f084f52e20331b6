/*
 * First wizard page, where the user chooses whether to purchase, activate, extend a trial or use
 * the trial. Next acts on the first selected option in that order. The other handlers open related
 * web pages, copy the request code or show the license agreement.
 */
using System.Windows;
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class WelcomePage
{
    public WelcomePage()
    {
        InitializeComponent();
    }
    private void activationFaqHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/Support/KB/Article.aspx?KBArticleID=165");
    }

    private void contactUsHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/AboutUs/ContactUs.aspx");
    }

    private void copyRequestCodeButton_Click(object sender, RoutedEventArgs e)
    {
        requestCodeTextBox.SelectAll();
        requestCodeTextBox.Copy();
    }

    private void licenseAgreementHyperlink_Click(object sender, RoutedEventArgs e)
    {
        // The agreement window is owned by the wizard window and shown modally, so it stays in
        // front and blocks the wizard until it is closed.
        var window = new LicenseAgreementWindow();
        window.Owner = Owner;
        window.ShowDialog();
    }

    private void privacyPolicyHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/AboutUs/PrivacyPolicy.aspx");
    }

    public override void Next()
    {
        // Purchase only opens the shop cart for this product in the browser and returns, leaving
        // the wizard open.
        if (ViewModel.Purchase)
        {
            var productId = ViewModel.ProductId;
            ProcessLauncher.LaunchBrowser($"http://www.vendor.example/Shop/ViewCart.aspx?AddProductID={productId}");
            return;
        }

        if (ViewModel.Activate)
        {
            EnterActivationCodePage page = new();
            NavigationService!.Navigate(page); ;
            return;
        }

        if (ViewModel.ExtendTrial)
        {
            EnterTrialExtensionCodePage page = new();
            NavigationService!.Navigate(page); ;
            return;
        }

        if (ViewModel.Trial)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            // ActivationWizard.Show then checks the trial only if days remain.
            Owner.Close();
            return;
        }
    }
}
