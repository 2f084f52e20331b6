/*
 * Downloads an update behind a progress bar and, once progress reaches 100 without a cancel,
 * launches the installer and shuts the application down. Window_Loaded only starts the download,
 * while the install step lives in the progress handler, which is subscribed in the constructor and
 * removed when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TELTANOR.Components.AutoUpdate.Windows
{
    public partial class DownloadingUpdateWindow
    {
        private readonly IAutoUpdateClient autoUpdateClient;
        private readonly bool isDowngrade;

        public DownloadingUpdateWindow(IAutoUpdateClient autoUpdateClient, bool isDowngrade)
        {
            InitializeComponent();
            this.autoUpdateClient = autoUpdateClient;
            // The client is shared and outlives this window, so Window_Closed must detach this
            // handler or a closed window would keep receiving progress.
            this.autoUpdateClient.DownloadProgressChanged += autoUpdateClient_DownloadProgressChanged;
            this.isDowngrade = isDowngrade;
        }

        private async void Window_Loaded(object sender, EventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                await autoUpdateClient.DownloadUpdate().ConfigureAwait(false);
            }
            catch (AutoUpdateException aux)
            {
                MessageBox.Show("Unable to start the update. " + aux.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
                // Close goes through the dispatcher because ConfigureAwait(false) may resume off
                // the UI thread.
                Dispatcher.Invoke(Close);
            }
            finally
            {
                Dispatcher.Invoke(() => Cursor = System.Windows.Input.Cursors.Arrow);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            autoUpdateClient.DownloadProgressChanged -= autoUpdateClient_DownloadProgressChanged;
        }

        private void autoUpdateClient_DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;

            if (e.ProgressPercentage == 100 && !autoUpdateClient.IsCancelled)
            {
                progressBar.Value = 100;

                try
                {
                    // The downgrade flag passed in by ShowUpdateAvailable goes straight to the
                    // installer.
                    autoUpdateClient.LaunchInstaller(isDowngrade);
                    Application.Current.Shutdown();
                }
                catch (AutoUpdateException aux)
                {
                    MessageBox.Show(aux.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // On a failed launch the application keeps running and only this window
                    // closes.
                    Close();
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            autoUpdateClient.Cancel();
            Close();
        }
    }
}
