/*
 * Closing page after a successful activation: Next closes the owning wizard window with a true
 * dialog result, and the hyperlink opens the contact page in a browser.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class CompletePage
{
    public CompletePage()
    {
        InitializeComponent();
    }

    private void contactUsHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("https://www.vendor.example/AboutUs/ContactUs.aspx");
    }

    /// <summary>
    /// Setting DialogResult to true makes the wizard's ShowDialog return true.
    /// </summary>
    public override void Next()
    {
        Owner.DialogResult = true;
        Owner.Close();
    }
}
