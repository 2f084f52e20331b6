/*
 * Hosts the Windows service. Main wires process-wide handlers for unhandled exceptions, unobserved
 * task exceptions and process exit, then hands the service to the service control manager. OnStart
 * moves start-up to a background thread, where licensing must initialize before the mail relay
 * timer, the IPC server and, if enabled, the auto-update timer start. OnStop tears these down in
 * reverse order and saves settings. ReportException is the shared fatal-error path for these
 * handlers and the timer services: it logs, may send a telemetry report with a minidump, and ends
 * the process.
 */
using System;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using TELTANOR.Components.Telemetry;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.Service
{
    public class ExchangeConnectorService : ServiceBase, IServiceNotifications
    {
        private readonly IpcServer ipcServer;
        private readonly MailRelayTimerService mailRelayTimerService = new MailRelayTimerService();
        private readonly LicensingTimerService licensingTimerService = new LicensingTimerService();
        private readonly AutoUpdateTimerService autoUpdateTimerService = new AutoUpdateTimerService();

        /// <summary>
        /// The timer service fields are already built by their initializers when this runs, so the
        /// license event is subscribed before any timer can start.
        /// </summary>
        private ExchangeConnectorService()
        {
            InitializeComponent();

            ipcServer = new IpcServer(this);
            licensingTimerService.LicenseValidationFailed += licensingTimerService_LicenseValidationFailed;
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The handlers are registered before the service object is built, so an exception
            // thrown by the field initializers or the constructor already goes through
            // ReportException.
            AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.ProcessExit += AppDomain_CurrentDomain_ProcessExit;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            ExchangeConnectorService service = new ExchangeConnectorService();
            Run(service);
        }

        private void InitializeComponent()
        {
            ServiceName = "TELTANOR Exchange Connector Service";
        }

        private void InitializeBackground()
        {
            // When activation does not initialize, nothing else is started and the service stops
            // itself.
            if (licensingTimerService.Start())
            {
                mailRelayTimerService.Start();
                ipcServer.StartListening();

                if (AppSettings.Current.AutoUpdate.Enabled)
                {
                    autoUpdateTimerService.Start();
                }
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// The finally block calls Environment.Exit(1) on every path, so callers never regain
        /// control and the process exits with code 1 even when logging or telemetry fails.
        /// reportTelemetryException limits recursion: a failure while reporting is reported once
        /// more with the flag cleared, and a failure inside that nested report is swallowed.
        /// </summary>
        internal static void ReportException(Exception exception, bool reportTelemetryException)
        {
            try
            {
                Logger.LogException(exception.Message, exception);

                if (AppSettings.Current.Logging.SendFatalErrorReports)
                {
                    TelemetryReport report = new TelemetryReport(
                        TelemetryReportSeverity.Fatal,
                        AppSettings.Current.Logging.CaptureExtendedFatalErrorReports,
                        exception,
                        false);

                    // A dump file is written when either extended capture or minidump collection
                    // is on, but it is attached to the report only when CollectMinidump is set.
                    if (AppSettings.Current.Logging.CaptureExtendedFatalErrorReports
                        || Components.Telemetry.Configuration.TelemetrySection.Current.CollectMinidump)
                    {
                        try
                        {
                            // The time part uses hyphens because colons are not allowed in Windows
                            // file names; the dump file is left in the settings folder.
                            string fileName = Path.Combine(AppData.ApplicationSettingsFolder, String.Format("{0:yyyy-MM-dd HH-mm-ss}.dmp", DateTime.Now));
                            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough))
                            {
                                ProcessTelemetryCollector.CollectProcessMiniDump(stream);
                                stream.Flush();
                                stream.Close();
                            }

                            if (Components.Telemetry.Configuration.TelemetrySection.Current.CollectMinidump)
                            {
                                // The file is read only after the using block has flushed and
                                // closed the stream, and an empty dump is not attached.
                                byte[] miniDump = File.ReadAllBytes(fileName);
                                if (miniDump.Length > 0)
                                {
                                    report.Attachments = new TelemetryAttachment[]
                                    {
                                        new TelemetryAttachment
                                        {
                                            ContentType = "dmpfile",
                                            FileName = String.Format("Minidump-{0:yyyy-MM-dd}.dmp", DateTime.Now),
                                            Data = miniDump
                                        }
                                    };
                                }
                            }
                        }
                        catch (Exception telemetryException)
                        {
                            //avoid recursion
                            if (reportTelemetryException)
                            {
                                try
                                {
                                    ReportException(telemetryException, false);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    //submit the custom telemetry report
                    TelemetryService.Current.Submit(report);
                }
            }
            catch (Exception loggingException)
            {
                //avoid recursion
                if (reportTelemetryException)
                {
                    try
                    {
                        ReportException(loggingException, false);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                Environment.Exit(1);
            }
        }

        private static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception when non-CLS code throws; such objects are
            // ignored here.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                ReportException(exception, true);
            }
        }

        private static void AppDomain_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Logger.Close();
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            ReportException(e.Exception, true);
        }

        #region LicensingTimerService Event Handlers

        /// <summary>
        /// An invalid license or an expired trial stops the service on the first report, but
        /// connection failures stop it only when the count is exactly 5. LicensingTimerService
        /// raises the event from the fourth consecutive failure on, so the fourth is ignored and
        /// the fifth, a day later, stops the service.
        /// </summary>
        private void licensingTimerService_LicenseValidationFailed(object sender, LicenseValidationFailedEventArgs e)
        {
            if (e.FailureMode == LicenseValidationFailureMode.InvalidLicense
                || e.FailureMode == LicenseValidationFailureMode.TrialExpired
                || e.ConnectionFailures == 5)   //stop service after 5 connection failures
            {
                Stop();
            }
        }

        #endregion

        #region ServiceBase Members

        protected override void OnStart(string[] args)
        {
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // Start-up runs on its own thread, so OnStart returns to the service control manager
            // without waiting for license initialization.
            ThreadStart ts = new ThreadStart(InitializeBackground);
            Thread t = new Thread(ts);
            t.Start();
        }

        protected override void OnStop()
        {
            // Each step sits in the finally block of the one before, so an exception in any stop
            // call still lets the later ones run and settings are always saved. The exception then
            // propagates and the closing verbose log line is skipped.
            try
            {
                autoUpdateTimerService.Stop();
            }
            finally
            {
                try
                {
                    ipcServer.StopListening();
                }
                finally
                {
                    try
                    {
                        mailRelayTimerService.Stop();
                    }
                    finally
                    {
                        try
                        {
                            licensingTimerService.Stop();
                        }
                        finally
                        {
                            // Saving last persists settings changed while the service ran, such as
                            // the auto-update next-check time.
                            AppSettings.Current.SaveChanges();
                        }
                    }
                }
            }

            Logger.LogVerbose("Pre-stop cleanup process completed. The service is stopping.");
        }

        protected override void Dispose(bool disposing)
        {
            autoUpdateTimerService?.Dispose();
            licensingTimerService?.Dispose();
            mailRelayTimerService?.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region IServiceNotications Members

        /// <summary>
        /// These explicit members are reached only through the ServiceNotifications object that
        /// IpcServer publishes, so IPC clients call them indirectly.
        /// </summary>
        bool IServiceNotifications.IsUpdateAvailable()
        {
            return autoUpdateTimerService.IsUpdateAvailable;
        }

        void IServiceNotifications.RefreshConfiguration()
        {
            AppSettings.RefreshSettings();
        }

        void IServiceNotifications.DownloadNow()
        {
            mailRelayTimerService.DownloadMail();
        }

        #endregion
    }
}
