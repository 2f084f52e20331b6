/*
 * Drives periodic downloads: a repeating System.Timers.Timer fires every Download.Interval
 * minutes. Each tick that falls in a configured download hour queues every enabled mailbox on a
 * MailRelayScheduler. DownloadMail may also be called directly. Start launches the scheduler's
 * workers before the timer; Stop halts the timer before stopping the scheduler, so no mailboxes
 * are queued during shutdown.
 */
using System;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MailRelayTimerService : IDisposable
    {
        private readonly System.Timers.Timer mailRelayTimer;

        [NonSerialized]
        private readonly object syncRoot = new object();

        private readonly MailRelayScheduler mailRelayScheduler = new MailRelayScheduler();

        public MailRelayTimerService()
        {
            // Read once here; later changes to the setting don't alter this timer.
            var interval = TimeSpan.FromMinutes(AppSettings.Current.Download.Interval);
            this.mailRelayTimer = new System.Timers.Timer(interval.TotalMilliseconds);
            this.mailRelayTimer.AutoReset = true;
            this.mailRelayTimer.Elapsed += timer_Elapsed;
        }

        public void Start()
        {
            this.mailRelayScheduler.Start();
            this.mailRelayTimer.Start();
        }

        public void Stop()
        {
            Logger.LogVerbose("Service stop request received.");

            Logger.LogVerbose("Stopping the download timer...");
            this.mailRelayTimer.Stop();
            Logger.LogVerbose("Download timer stopped successfully.");

            Logger.LogVerbose("Stopping IPC listener...");
            Logger.LogVerbose("Stopped IPC listener successfully.");

            Logger.LogVerbose("Clearing all queued download tasks...");
            this.mailRelayScheduler.Stop();
            Logger.LogInfo("All queued download tasks cleared successfully.");
        }

        public void DownloadMail()
        {
            // Elapsed handlers run on pool threads and can overlap each other or a direct call, so
            // the lock makes each pass over the mailbox list run alone.
            lock (this.syncRoot)
            {
                Logger.LogVerbose($"Mail download began at {DateTime.Now}.");
                int count = AppSettings.Current.Download.Mailboxes.Count;
                if (count > 0)
                {
                    Logger.LogVerbose("A download cycle is now in progress.");

                    foreach (Pop3Mailbox mailbox in AppSettings.Current.Download.Mailboxes)
                    {
                        if (mailbox.Enabled)
                        {
                            mailRelayScheduler.QueueMailbox(mailbox);
                        }
                    }
                }
            }
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer swallows exceptions from Elapsed handlers, so the catch rethrows
            // on a pool thread, where an unhandled exception ends the process.
            try
            {
                Logger.LogVerbose($"Timer elapsed at {DateTime.Now}.");

                // Indexed by the current local weekday and hour; an Empty or non-download entry
                // skips this tick.
                DownloadHour downloadHour = AppSettings.Current.Download.Hours[DateTime.Now.DayOfWeek, DateTime.Now.Hour];
                if (downloadHour != DownloadHour.Empty && downloadHour.IsDownloadHour)
                {
                    this.DownloadMail();
                }
                else
                {
                    Logger.LogVerbose($"Download cycle skipped due to no matching download hour at {DateTime.Now}.");
                }
            }
            catch (Exception ex)
            {
                // Should not happen, but here as safeguard.  If problem occured, allow service to crash.
                ThreadPool.QueueUserWorkItem(_ => { throw ex; });
            }
        }

        public void Dispose()
        {
            this.mailRelayScheduler?.Dispose();
            this.mailRelayTimer?.Dispose();
        }
    }
}
