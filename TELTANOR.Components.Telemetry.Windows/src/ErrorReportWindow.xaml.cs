/*
 * Main error report dialog where the user describes the failure; the restart or close button sets
 * the ShowDialog result, true or false, which the caller reads as the restart choice.
 */
using TELTANOR.Components.Telemetry.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System;
using System.Windows;

namespace TELTANOR.Components.Telemetry.Windows
{
    public partial class ErrorReportWindow : Window<ErrorReportViewModel>
    {
        public ErrorReportWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Without an owner there is no window to center on, so the dialog centers on the screen.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e) {
            if (Owner == null) {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e) {
            this.RemoveMaximizeButton();
        }

        /// <summary>
        /// The minimum size is fixed to the initial laid-out size, so the user can only enlarge the
        /// window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            MinHeight = Height;
            MinWidth = Width;
            descriptionTextBox.Focus();
        }

        private void restartButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void viewDetailsButton_Click(object sender, RoutedEventArgs e) {
            new ErrorReportDetailsWindow { ViewModel = ViewModel, Owner = this }.ShowDialog();
        }
    }
}
