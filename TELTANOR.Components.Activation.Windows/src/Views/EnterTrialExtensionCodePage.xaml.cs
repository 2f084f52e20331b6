/*
 * Page for entering a trial extension code: the request code can be copied out and the extension
 * code pasted in. Next asks the view model to extend the trial, then shows any returned error or
 * moves to the trial-extended page.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;
using System.Windows.Input;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class EnterTrialExtensionCodePage
{
    public EnterTrialExtensionCodePage()
    {
        InitializeComponent();
    }

    private void copyRequestCodeButton_Click(object sender, RoutedEventArgs e)
    {
        // Selecting all first makes Copy take the whole request code.
        requestCodeTextBox.SelectAll();
        requestCodeTextBox.Copy();
    }

    private void pasteTrialExtensionCodeButton_Click(object sender, RoutedEventArgs e)
    {
        trialExtensionCodeTextBox.Clear();
        trialExtensionCodeTextBox.Paste();
    }

    private void technicalSupportHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/Support");
    }

    public override void Next()
    {
        try
        {
            Owner.Cursor = Cursors.Wait;

            // Unlike activation and transfer, ExtendTrial is called synchronously. A null result
            // means success and navigates on; any other string is shown as an error and the page
            // stays put.
            var message = ViewModel.ExtendTrial();
            if (message != null)
            {
                MessageBox.Show(message, "Enter Trial Extension Code", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                TrialExtendedPage page = new();
                NavigationService!.Navigate(page);
            }
        }
        catch (ActivationException ex)
        {
            MessageBox.Show(ex.Message, "Enter Trial Extension Code", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            Owner.Cursor = Cursors.Arrow;
        }
    }
}
