/*
 * Page that collects what the view model needs to transfer an activation. Next runs the transfer,
 * then either shows the returned error or navigates to the transfer-complete page. The hyperlinks
 * open client-service, password-reset and support pages.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;
using System.Windows.Input;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class TransferActivationPage
{
    public TransferActivationPage()
    {
        InitializeComponent();
    }

    private void clientServicesHyperLink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("https://www.vendor.example/ClientServices");
    }

    private void resetPasswordHyperLink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("https://www.vendor.example/ResetPassword.aspx");
    }

    private void technicalSupportHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/Support");
    }

    public override async void Next()
    {
        try
        {
            Owner.Cursor = Cursors.Wait;

            // A PasswordBox cannot be bound, so its password is handed over here.
            ViewModel.Password = passwordTextBox.Password;
            // A non-null message is an error. Returning here keeps the user on this page with the
            // entered values intact so they can retry.
            var message = await ViewModel.TransferActivation();
            if (message != null)
            {
                MessageBox.Show(message, "Transfer Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var page = new TransferCompletePage();
            NavigationService!.Navigate(page);
        }
        catch (ActivationException ex)
        {
            MessageBox.Show(ex.Message, "Transfer Activation", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Restores the normal cursor on every path, including the early return and a thrown
            // ActivationException.
            Owner.Cursor = Cursors.Arrow;
        }
    }
}
