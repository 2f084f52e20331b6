using System;
using System.Diagnostics;
using System.IO;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
    /// <summary>
    /// Writes tab-separated log lines to one file per local date, named
    /// ExchangeConnectorLog-yyyy-MM-dd.log in FolderPath. Each Write first checks whether the date
    /// has changed, and if so closes the current listener and opens a new file. Each listener is
    /// also added to the global Trace.Listeners collection, and Trace.AutoFlush is switched on
    /// process-wide. syncRoot serialises rollover and writing so that a line never goes to a
    /// listener that is being replaced.
    /// </summary>
    class TextLoggingProvider : ILoggingProvider, IDisposable
    {
        private TextWriterTraceListener traceListener;
        private DateTime? currentFileDateTime;

        [NonSerialized]
        private readonly object syncRoot = new object();

        public TextLoggingProvider(LogLevel logLevel, string folderPath)
        {
            LogLevel = logLevel;
            FolderPath = folderPath;

            Trace.AutoFlush = true;
            CreateNewFileForToday();
        }

        public string FolderPath { get; }

        private void CreateNewFileForToday()
        {
            lock (syncRoot)
            {
                // DateTime.Today is the local date, so files roll over at local midnight.
                var utcToday = DateTime.Today; 
                // A new file is opened on the first call, or on the first Write after the date
                // changes. On later calls the same day this block is skipped.
                if (!currentFileDateTime.HasValue || currentFileDateTime.Value != utcToday)
                {
                    if (traceListener != null)
                    {
                        traceListener.Flush();
                        traceListener.Close();
                        traceListener.Dispose();
                    }

                    currentFileDateTime = utcToday;
                    var filename = Path.Combine(FolderPath, $"ExchangeConnectorLog-{utcToday:yyyy-MM-dd}.log");

                    traceListener = new TextWriterTraceListener(filename);
                    Trace.Listeners.Add(traceListener);
                }
            }
        }

        public LogLevel LogLevel { get; }

        public void Write(string message, LogLevel logLevel)
        {
            // The rollover check runs before level filtering, so even a filtered-out message can
            // start a new day's file.
            CreateNewFileForToday();

            if (logLevel <= LogLevel)
            {
                lock (syncRoot)
                {
                    // Each line is the local timestamp with milliseconds, the level name and the
                    // message, separated by tabs.
                    traceListener.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{logLevel}\t{message}");
                    traceListener.Flush();
                }
            }
        }

        public void WriteSmtpCommand(string serverName, string command, string response, LogLevel logLevel)
        {
            Write("SMTP Command\t" + serverName + "\t" + command + "\t" + response, logLevel);
        }

        public void WritePop3Command(string serverName, string mailbox, string command, string response, LogLevel logLevel)
        {
            Write("POP3 Command\t" + serverName + "\t" + mailbox + "\t" + command + "\t" + response, logLevel);
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// The null check covers a listener that was never created.
        /// </summary>
        public void Dispose()
        {
            traceListener?.Dispose();
        }
    }
}
