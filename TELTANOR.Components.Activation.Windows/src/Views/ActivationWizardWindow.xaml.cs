/*
 * Hosts the activation wizard. The window frames one WizardPage at a time, starting at
 * WelcomePage, and routes Next and Back to whichever page is shown. The About button opens an
 * owned About dialog with the activation buttons hidden.
 */
using System;
using System.Windows;
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using WizardPage = TELTANOR.Components.Windows.WizardPage;

namespace TELTANOR.Components.Activation.Windows.Views
{
    /// <summary>
    /// Interaction logic for ActivationWizardWindow.xaml
    /// </summary>
    public partial class ActivationWizardWindow : Window<ActivationViewModel>
    {
        public ActivationWizardWindow()
        {
            InitializeComponent();

            // Set start page.
            CurrentPage = new WelcomePage();
        }

        public WizardPage CurrentPage
        {
            get => wizardPageFrame.Content as WizardPage;
            // Frame navigation completes asynchronously, so the getter may still return the
            // previous page right after a set. It returns null when the content is not a
            // WizardPage.
            set => wizardPageFrame.Navigate(value);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized fires once the native window handle exists.
            this.RemoveMaximizeButton(); // Disable maximize button for this window.
            this.RemoveMinimizeButton(); // Disable minimize button for this window.
        }

        private void aboutButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new AboutWindow
            {
                Owner = this,
                ViewModel = new AboutViewModel()
            };
            // Hiding the activate button also hides the transfer button, since that flag requires
            // it.
            window.ViewModel.ShowActivateButton = false;
            window.ShowDialog();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage?.Next();
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage?.Back();
        }
    }
}
