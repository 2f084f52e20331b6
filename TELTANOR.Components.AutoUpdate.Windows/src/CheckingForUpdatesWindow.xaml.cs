/*
 * Runs a manual update check behind a wait cursor, then either hands a found update to
 * AutoUpdateWindowsClient.ShowUpdateAvailable or reports that none exists. The cancel button
 * cancels the shared client, and the load handler checks IsCancelled after the await so that a
 * cancelled check shows nothing.
 */
using System;
using System.Windows;

namespace TELTANOR.Components.AutoUpdate.Windows
{
    public partial class CheckingForUpdatesWindow
    {
        private readonly AutoUpdateWindowsClient autoUpdateWindowsClient;

        public CheckingForUpdatesWindow(AutoUpdateWindowsClient autoUpdateWindowsClient)
        {
            InitializeComponent();
            this.autoUpdateWindowsClient = autoUpdateWindowsClient;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
                // cursor reset and Close go through Dispatcher.Invoke below.
                var latestVersion = await autoUpdateWindowsClient.AutoUpdateClient.GetLatestVersion().ConfigureAwait(false);

                if (autoUpdateWindowsClient.AutoUpdateClient.IsCancelled)
                    return;

                // A null result, or one with neither flag set, counts as already up to date.
                if (latestVersion != null && (latestVersion.IsUpdateAvailable || latestVersion.IsDowngradeRequired))
                {
                    autoUpdateWindowsClient.ShowUpdateAvailable(latestVersion.LatestVersion, this);
                }
                else
                {
                    MessageBox.Show("You are currently running the latest version of " + AppInformation.ProductName + ".",
                        AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (AutoUpdateException aux)
            {
                // Errors after a cancel are dropped, since the user already closed the window.
                if (!autoUpdateWindowsClient.AutoUpdateClient.IsCancelled)
                    MessageBox.Show(aux.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Dispatcher.Invoke(() =>
                {
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    Close();
                });
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            autoUpdateWindowsClient.AutoUpdateClient.Cancel();
            Close();
        }
    }
}
