/*
 * Writes log messages to the Windows event log under the fixed source name in EventSource,
 * dropping any message whose level compares greater than the provider's LogLevel threshold. The
 * SMTP and POP3 helpers format their fields into multi-line text and pass it through Write, so
 * they get the same filtering, type mapping and truncation. Close does nothing, because no handle
 * is held between writes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
	public class EventLogLoggingProvider : ILoggingProvider
	{
        public const string EventSource = "TELTANOR Exchange Connector Service";

        public EventLogLoggingProvider(LogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        #region ILoggingProvider Members

        public LogLevel LogLevel { get; set; }

        public void Write(string message, LogLevel logLevel)
        {
            // A message is written only when its level compares less than or equal to the
            // threshold, so the threshold is the most detailed level that still gets through.
            if (logLevel <= LogLevel)
            {
                try
                {
                    EventLogEntryType entryType;

                    // Critical and Error both become Error entries and Warning becomes Warning;
                    // every other level, including Info and Verbose, falls through to Information.
                    if (logLevel == LogLevel.Critical || logLevel == LogLevel.Error)
                    {
                        entryType = EventLogEntryType.Error;
                    }
                    else if (logLevel == LogLevel.Warning)
                    {
                        entryType = EventLogEntryType.Warning;
                    }
                    else
                    {
                        entryType = EventLogEntryType.Information;
                    }

                    // Longer messages are cut to their first 32766 characters, so a
                    // 40000-character message loses its last 7234. A null message is passed on
                    // unchanged.
                    if (message != null && message.Length > 32766)
                    {
                        message = message.Substring(0, 32766);
                    }
                    // Only Win32Exception and InvalidOperationException from the write are
                    // swallowed, so those failures never reach the caller. Any other exception
                    // type propagates.
                    EventLog.WriteEntry(EventSource, message, entryType);
                }
                catch (Win32Exception)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public void WriteSmtpCommand(string serverName, string command, string response, LogLevel logLevel)
        {
            Write("SMTP Command\r\nServer: " + serverName + "\r\nCommand: " + command + "\r\nResponse: " + response, logLevel);
        }

        public void WritePop3Command(string serverName, string mailbox, string command, string response, LogLevel logLevel)
        {
            Write("POP3 Command\r\nServer: " + serverName + "\r\nMailbox: " + mailbox + "\r\nCommand: " + command + "\r\nResponse: " + response, logLevel);
        }

        public void Close()
        {
            
        }

        #endregion
    }
}
