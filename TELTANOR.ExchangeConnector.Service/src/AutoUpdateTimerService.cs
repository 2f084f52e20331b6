/*
 * Checks for a newer version on an hourly timer, but contacts the update service only once the
 * stored next-check time has passed, then moves that time forward by the configured number of
 * days. The result is kept in IsUpdateAvailable, which the service returns to IPC clients, and an
 * available update is logged and emailed when auto-update is enabled. The schedule lives in
 * AppSettings.Current.AutoUpdate, so the constructor, the Elapsed handler and the settings save in
 * the service's OnStop all share it.
 */
using System;
using System.Threading;
using System.Timers;
using TELTANOR.Components.AutoUpdate;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.Service
{
    public sealed class AutoUpdateTimerService : IDisposable
    {
        private readonly System.Timers.Timer autoUpdateTimer;

        public AutoUpdateTimerService()
        {
            // Seeding an unset check time makes the first real check wait a full interval: with
            // Interval 7, a fresh install first checks seven days after this object is built.
            if (!AppSettings.Current.AutoUpdate.NextCheckTime.HasValue)
            {
                AppSettings.Current.AutoUpdate.NextCheckTime = DateTime.Now.AddDays(AppSettings.Current.AutoUpdate.Interval);
            }

            // The hourly tick only compares times, so a due check runs at most about an hour late.
            TimeSpan updateInterval = TimeSpan.FromHours(1);     //updates will be checked every hour
            autoUpdateTimer = new System.Timers.Timer(updateInterval.TotalMilliseconds);
            autoUpdateTimer.AutoReset = true;
            autoUpdateTimer.Elapsed += autoUpdateTimer_Elapsed;
        }

        public bool IsUpdateAvailable { get; private set; }

        public void Start()
        {
            autoUpdateTimer.Start();
        }

        public void Stop()
        {
            Logger.LogVerbose("Stopping the auto-update timer...");
            autoUpdateTimer.Stop();
            Logger.LogVerbose("Auto-update timer stopped successfully.");
        }

        private async void autoUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (AppSettings.Current.AutoUpdate.NextCheckTime <= DateTime.Now)
                {
                    try
                    {
                        AutoUpdateResponse response = await AutoUpdateService.Current.GetLatestVersion();
                        //no answer comes back when no update service is configured
                        if (response != null && response.IsUpdateAvailable)
                        {
                            // Nothing here sets this back to false, so once an update is seen it
                            // stays reported until the process ends.
                            IsUpdateAvailable = true;

                            string message = Properties.Resources.AutoUpdateUpdateAvailableMessageFormat(response.LatestVersion, response.DownloadUrl);
                            if (AppSettings.Current.AutoUpdate.Enabled)
                            {
                                Logger.LogInfo(message);
                                EmailNotification.Send(Properties.Resources.UpdateAvailableEmailSubject, message, false);
                            }
                        }
                    }
                    catch (AutoUpdateException ex)
                    {
                        Logger.LogWarning(Properties.Resources.AutoUpdateErrorMessage, ex);
                    }

                    // This runs after both a successful check and an AutoUpdateException, so a
                    // failing update service is retried one interval later rather than on every
                    // hourly tick.
                    AppSettings.Current.AutoUpdate.NextCheckTime = DateTime.Now.AddDays(AppSettings.Current.AutoUpdate.Interval);
                }
            }
            catch (Exception ex)
            {
                ExchangeConnectorService.ReportException(ex, true);
                ThreadPool.QueueUserWorkItem((_) => { throw ex; });
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            autoUpdateTimer?.Dispose();
        }

        #endregion
    }
}
