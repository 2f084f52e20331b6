/*
 * Turns update notices from a shared auto-update client into WPF dialogs. Automatic notices reach
 * ShowUpdateAvailable through the UpdateAvailable handler with no owner window. CheckForUpdate
 * instead runs a modal manual check whose window calls ShowUpdateAvailable itself, and the handler
 * is detached for that check so both paths cannot prompt together. A confirmed update then opens
 * DownloadingUpdateWindow with the same client.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TELTANOR.Components.AutoUpdate.Windows
{
    public class AutoUpdateWindowsClient
    {
        public IAutoUpdateClient AutoUpdateClient { get; } = AutoUpdateClientFactory.CreateAutoUpdateClient();

        public AutoUpdateWindowsClient()
        {
            // Hands the client the synchronization context of the thread constructing this object,
            // or a default context if that thread has none.
            AutoUpdateClient.SynchronizationContext = AsyncOperationManager.SynchronizationContext;
            AutoUpdateClient.UpdateAvailable += AutoUpdateClient_UpdateAvailable;
        }


        public void CheckForUpdate(Window owner)
        {
            try
            {
                AutoUpdateClient.UpdateAvailable -= AutoUpdateClient_UpdateAvailable;
                var checkingForUpdatesWindow = new CheckingForUpdatesWindow(this);
                checkingForUpdatesWindow.Owner = owner;
                checkingForUpdatesWindow.ShowDialog();
            }
            finally
            {
                // Runs in finally so automatic notices resume even if the dialog throws.
                AutoUpdateClient.UpdateAvailable += AutoUpdateClient_UpdateAvailable;
            }
        }

        public void ShowUpdateAvailable(Version latestVersion, Window owner)
        {
            bool downloadUpdate;

            if (AutoUpdateConfiguration.Current.ShowOptions)
            {
                downloadUpdate = MessageBox.Show
                (
                    String.Format("An update to {0} (version {1}) is available.\r\n\r\n", AppInformation.ProductName, latestVersion) +
                        String.Format("You are currently running version {0}.\r\n\r\n", AppInformation.Version) +
                        "Would you like to download and install the update now?",
                    AppInformation.ProductName,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Asterisk
                ) == MessageBoxResult.Yes;
            }
            else
            {
                MessageBox.Show
                (
                    String.Format("An update to {0} (version {1}) is available.\r\n\r\n", AppInformation.ProductName, latestVersion) +
                        AppInformation.ProductName + " will now download and install the update.",
                    AppInformation.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk
                );

                downloadUpdate = true;
            }

            if (downloadUpdate)
            {
                // Example: running 2.1 while 2.0 is reported gives true, which tells the download
                // window to treat the install as a downgrade.
                var isDowngrade = (latestVersion < AppInformation.Version);

                // Invoke runs the modal window on the application's UI thread and blocks until it
                // closes, since the caller in CheckingForUpdatesWindow may be on a pool thread
                // after ConfigureAwait(false).
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var window = new DownloadingUpdateWindow(AutoUpdateClient, isDowngrade);
                    window.Owner = owner;
                    window.ShowDialog();
                });
            }
        }

        private void AutoUpdateClient_UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            // No owner window is known here, so the prompts and the download window open unowned.
            ShowUpdateAvailable(e.AutoUpdateResponse.LatestVersion, null);
        }
    }
}
