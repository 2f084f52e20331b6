/*
 * Page where the user copies the request code out and pastes an activation code in. Next asks the
 * view model to activate, then either shows the returned error text or moves to the completion
 * page.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;
using System.Windows.Input;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class EnterActivationCodePage
{
    public EnterActivationCodePage()
    {
        InitializeComponent();
    }

    private void technicalSupportHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/Support");
    }

    private void copyRequestCodeButton_Click(object sender, RoutedEventArgs e)
    {
        // Selecting everything first makes Copy put the whole request code on the clipboard, not
        // just the user's current selection.
        requestCodeTextBox.SelectAll();
        requestCodeTextBox.Copy();
    }

    private void pasteActivationCodeButton_Click(object sender, RoutedEventArgs e)
    {
        // Clearing first makes the paste replace the box's contents instead of inserting at the
        // caret.
        activationCodeTextBox.Clear();
        activationCodeTextBox.Paste();
    }

    private void clientServicesPortalHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("https://www.vendor.example/ClientServices");
    }

    private void activationFaqHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("http://www.vendor.example/Support/KB/Article.aspx?KBArticleID=165");
    }

    public override async void Next()
    {
        try
        {
            Owner.Cursor = Cursors.Wait;

            // A non-null string from Activate is an error message to show, and the user stays on
            // this page. Null means success, which is the only path that navigates on.
            var message = await ViewModel.Activate();
            if (message != null)
            {
                MessageBox.Show(message, "Activate Product", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                CompletePage page = new();
                NavigationService!.Navigate(page);
            }
        }
        catch (ActivationException ex)
        {
            MessageBox.Show(ex.Message, "Activate Product", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Runs on success, error and exception alike, so the wait cursor is always reset.
            Owner.Cursor = Cursors.Arrow;
        }
    }
}
