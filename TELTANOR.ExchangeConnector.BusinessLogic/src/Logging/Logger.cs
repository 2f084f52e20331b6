/*
 * Static front end that sends each message to every registered logging provider whose threshold
 * admits the message's level. The static constructor registers an event log provider at Warning,
 * so logging works before settings are loaded. Initialize must run once AppSettings.Current is
 * available: it applies the configured event log level and adds the text-file and SQL providers
 * that are enabled. Plain messages are isolated per provider, so one failing provider does not
 * stop the others, but the POP3 and SMTP paths have no such guard.
 */
using System;
using System.Collections.Concurrent;
using TELTANOR.Components.Telemetry;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
    public static class Logger
    {
        [NonSerialized]
        private static readonly object syncRoot = new object();

        /// <summary>
        /// A ConcurrentBag keeps no order and allows duplicates. Providers are therefore visited in
        /// no fixed order, and each call to Initialize adds another text-file and SQL provider.
        /// </summary>
        private static readonly ConcurrentBag<ILoggingProvider> loggingProviders = new ConcurrentBag<ILoggingProvider>();

        /// <summary>
        /// Kept in its own field so that Initialize can change this provider's level after it is
        /// already in the bag.
        /// </summary>
        private static EventLogLoggingProvider defaultEventLogLoggingProvider;

        static Logger()
        {
            lock (syncRoot)
            {
                defaultEventLogLoggingProvider = new EventLogLoggingProvider(LogLevel.Warning);
            }

            loggingProviders.Add(defaultEventLogLoggingProvider);
        }

        internal static void Initialize()
        {
            lock (syncRoot)
            {
                defaultEventLogLoggingProvider.LogLevel = AppSettings.Current.Logging.EventLogLogging.LogLevel;
            }

            // The text-file provider is added only when it is enabled and its folder path is
            // non-empty. A missing path silently disables it.
            if (AppSettings.Current.Logging.TextFileLogging.Enabled && !string.IsNullOrEmpty(AppSettings.Current.Logging.TextFileLogging.FolderPath))
            {
                TextLoggingProvider emailLogger = new TextLoggingProvider(AppSettings.Current.Logging.TextFileLogging.LogLevel, AppSettings.Current.Logging.TextFileLogging.FolderPath);
                loggingProviders.Add(emailLogger);
            }

            // The SQL provider has the same guard, with the connection string in place of the
            // folder path.
            if (AppSettings.Current.Logging.SqlLogging.Enabled && !string.IsNullOrEmpty(AppSettings.Current.Logging.SqlLogging.ConnectionString))
            {
                SqlLoggingProvider sqlLogger = new SqlLoggingProvider(AppSettings.Current.Logging.SqlLogging.LogLevel, AppSettings.Current.Logging.SqlLogging.ConnectionString);
                loggingProviders.Add(sqlLogger);
            }
        }

        /// <summary>
        /// Filters each provider by its own LogLevel, using the same comparison the providers
        /// apply. When a provider throws, the exception goes to telemetry if fatal error reports
        /// are enabled; otherwise it is dropped. Either way the loop moves on to the next provider.
        /// </summary>
        private static void LogMessage(string message, LogLevel logLevel)
        {
            foreach (var provider in loggingProviders)
            {
                if (provider.LogLevel >= logLevel)
                {
                    try
                    {
                        provider.Write(message, logLevel);
                    }
                    catch (Exception ex)
                    {
                        if(AppSettings.Current.Logging.SendFatalErrorReports)
                        {
                            var telemetryReport = new TelemetryReport(TelemetryReportSeverity.FatalError,
                                AppSettings.Current.Logging.CaptureExtendedFatalErrorReports, ex, true);
                            TelemetryService.Current.Submit(telemetryReport);
                        }
                    }
                }
            }
        } 

        /// <summary>
        /// Critical is the most restrictive level used here, so these messages reach any provider
        /// whose threshold is at least Critical.
        /// </summary>
        public static void LogCriticalError(string message)
        {
            LogMessage(message, LogLevel.Critical);
        }

        /// <summary>
        /// The exception details come from the telemetry report's text, which is appended on a new
        /// line. The report is built only for formatting and is not submitted here.
        /// </summary>
        public static void LogException(string message, Exception exception)
        {
            TelemetryReport telemetryReport = new TelemetryReport(TelemetryReportSeverity.Error, true, exception, true);
            LogMessage(message + "\r\n" + telemetryReport.ToString(), LogLevel.Critical);
        }

        public static void LogError(string message)
        {
            LogMessage(message, LogLevel.Error);
        }

        public static void LogWarning(string message)
        {
            LogMessage(message, LogLevel.Warning);
        }

        /// <summary>
        /// The report is built with Error severity while the message is logged at Warning level.
        /// Only the logged level affects filtering.
        /// </summary>
        public static void LogWarning(string message, Exception exception)
        {
            TelemetryReport telemetryReport = new TelemetryReport(TelemetryReportSeverity.Error, true, exception, true);
            LogMessage(message + "\r\n" + telemetryReport.ToString(), LogLevel.Warning);
        }

        public static void LogInfo(string message)
        {
            LogMessage(message, LogLevel.Info);
        }

        public static void LogVerbose(string message)
        {
            LogMessage(message, LogLevel.Verbose);
        }

        /// <summary>
        /// No try/catch here: an exception from any provider escapes to the caller and skips the
        /// providers not yet visited.
        /// </summary>
        public static void LogPop3Command(string serverName, string mailbox, string command, string response, LogLevel logLevel)
        {
            foreach (var provider in loggingProviders)
            {
                if (provider.LogLevel >= logLevel)
                {
                    provider.WritePop3Command(serverName, mailbox, command, response, logLevel);
                }
            }
        }

        public static void LogSmtpCommand(string serverName, string command, string response, LogLevel logLevel)
        {
            foreach (var provider in loggingProviders)
            {
                if (provider.LogLevel >= logLevel)
                {
                    provider.WriteSmtpCommand(serverName, command, response, logLevel);
                }
            }
        }

        /// <summary>
        /// Providers stay in the bag after Close, so later log calls still reach them.
        /// </summary>
        public static void Close()
        {
            foreach (var provider in loggingProviders)
            {
                provider.Close();
            }
        }
    }
}
