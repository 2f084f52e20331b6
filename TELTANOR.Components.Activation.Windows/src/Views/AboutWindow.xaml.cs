/*
 * Code-behind for the About dialog. Its buttons forward to the AboutViewModel, OK closes the
 * dialog with a true result, and the support and website links use their own displayed text as the
 * address to open.
 */
using System.Windows;
using System.Windows.Documents;
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;

namespace TELTANOR.Components.Activation.Windows.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window<AboutViewModel>
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and returns
            // true to the caller.
            DialogResult = true;
        }

        private void checkForUpdatesHyperLink_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CheckForUpdates();
        }

        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Activate();
        }

        private void transferActivationButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TransferActivation();
        }

        private void supportEmailHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The link's first inline must be a Run, or the click does nothing. Its text is the
            // email address passed on.
            if (supportEmailHyperLink.Inlines.FirstInline is Run run)
            {
                ProcessLauncher.CreateEmail(run.Text);
            }
        }

        private void websiteHyperLink_Click(object sender, RoutedEventArgs e)
        {
            if (websiteHyperLink.Inlines.FirstInline is Run run)
            {
                ProcessLauncher.LaunchBrowser(run.Text);
            }
        }
    }
}
