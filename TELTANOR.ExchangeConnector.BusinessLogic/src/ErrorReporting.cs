using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using System.Web;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
  /// <summary>
  /// This class is responsible for reporting conditions likely to lead to message delivery failure.
  /// The Exchange administrator is notified by email where possible, with the informational details
  /// written to the operating system's event log.
  /// </summary>
  public static class ErrorReporting
  {
    /// <summary>
    /// Event log source that reports are written under.
    /// </summary>
    private const string EventLogSourceName = "TELTANOR Exchange Connector Service";

    /// <summary>
    /// Provides synchronized access to the error report collection.
    /// </summary>
    [NonSerialized] private static readonly object syncRoot = new object();

    /// <summary>
    /// This holds one exception per mailbox and is exposed through Errors together with SyncRoot.
    /// Nothing in this file reads or writes it.
    /// </summary>
    private static readonly Dictionary<Pop3Mailbox, Exception> errors = new Dictionary<Pop3Mailbox, Exception>();

    /// <summary>
    /// The flag is volatile so the once-only check in ReportLoggingFailure sees writes made by
    /// other threads. It is never reset in this class.
    /// </summary>
    private static volatile bool hasReportedLoggingFailure;

    /// <summary>
    /// Provides access to the sync root object.
    /// </summary>
    public static object SyncRoot
    {
      // This lock object guards Errors; callers that touch that dictionary are expected to lock on
      // it.
      get { return syncRoot; }
    }

    /// <summary>
    /// Provides access to the error report collection.
    /// </summary>
    internal static Dictionary<Pop3Mailbox, Exception> Errors
    {
      get { return errors; }
    }

    /// <summary>
    /// Determines if an Internet connection is available by requesting the Google website.
    /// </summary>
    /// <returns><b>true</b> if the Internet connection is available, otherwise <b>false</b>.</returns>
    private static bool IsInternetConnectionAvailable()
    {
      // Each caught exception type means "no connection" and yields false. Exceptions of any other
      // type propagate to the caller.
      try
      {
        // This is a live HTTP round trip on the calling thread, so a download failure report waits
        // for it to succeed or time out.
        var request = (HttpWebRequest) WebRequest.Create("http://www.google.com/");
        using (var response = (HttpWebResponse) request.GetResponse())
        {
          // The request counts as a working connection on either an HTTP 200 or any response with
          // a body, so a non-OK status that still returns content is treated as connected.
          // Redirects are followed by HttpWebRequest before the status is seen.
          return response.StatusCode == HttpStatusCode.OK || response.ContentLength > 0;
        }
      }
      catch (System.Security.SecurityException)
      {
        // This exception occurs when trying to access a website that is blocked on the network.
        return false;
      }
      catch (ProtocolViolationException)
      {
        // This exception occurs when trying to access a website that is blocked on the network.
        return false;
      }
      catch (NotSupportedException)
      {
        // This exception occurs when trying to access an invalid network address.
        return false;
      }
      catch (WebException)
      {
        // This exception occurs when the specified website is not available.
        return false;
      }
      catch (FormatException)
      {
        // This exception occurs when trying to access an invalid network address.
        return false;
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that we were unable to log to the database.
    /// </summary>
    /// <param name="ex">The exception that caused the logging failure.</param>
    internal static void ReportLoggingFailure(Exception ex)
    {
      // Report logging failures only once
      if (hasReportedLoggingFailure)
        return;

      // The flag is set before emailing or logging, so a failure raised while reporting cannot
      // cause a second report. Logging failures are reported at most once for the life of the
      // process.
      hasReportedLoggingFailure = true;
      string message = string.Format("An error occurred while trying to log to the database.\r\n" +
        "Details: {0}", ex.Message);

      // The email is attempted before the event log, and failures inside EmailAdministrator are
      // logged there rather than thrown, so the event log entry below is still written.
      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(message);
      }

      // Write the message to the operating system's event log
      try
      {
        // An unavailable or unregistered event source surfaces as Win32Exception or
        // InvalidOperationException. Both are ignored, so reporting stays best-effort and never
        // throws into the caller.
        EventLog.WriteEntry(EventLogSourceName, message, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the POP3 client was not able to log into the POP3
    /// server or download from it.
    /// </summary>
    /// <param name="exception">The POP3 exception that caused the report.</param>
    /// <param name="mailbox">The POP3 mailbox that could not be logged into.</param>
    internal static void ReportDownloadFailure(Pop3Exception exception, Pop3Mailbox mailbox)
    {
      bool mustReport = true;
      string message = "TELTANOR Exchange Connector was unable to download from a POP3 account. ";
      // The connectivity check decides the wording. With a connection, the failure is blamed on
      // the mailbox's configuration or connection limits, and this is reported on every call.
      // Without one, a single "no internet" report is sent, guarded by
      // FailureHistory.HasReportedInternetNotAvailable.
      if (IsInternetConnectionAvailable())
      {
        // If the Internet connection is available, then the POP3 login must have failed.
        message +=
          string.Format(
            "Please check the download configuration for mailbox {0} on server {1}, and make sure that the maximum " +
            "number of outbound connections does not exceed the limit set by your firewall.\r\n" +
            "Details: {2}", mailbox.Name, mailbox.ServerName, exception.Message);
      }
      else
      {
        // The Internet connection is not available.

        // Check if we have already reported this failure
        if (FailureHistory.HasReportedInternetNotAvailable)
        {
          // If so, we are done
          mustReport = false;
        }
        else
        {
          // The flag is set before the report is sent, so later offline failures for any mailbox
          // stay silent while it remains true. Nothing in this file clears it.
          FailureHistory.HasReportedInternetNotAvailable = true;
          message +=
            "An internet connection was not detected. Please check your network settings.\r\n" +
            string.Format("Mailbox: {0}, Server: {1}\r\n", mailbox.Name, mailbox.ServerName) +
            "Details: " + exception.Message;
        }
      }

      // When an offline condition was already reported, neither an email nor an event log entry is
      // written.
      if (mustReport)
      {
        if (Configuration.EmailAdministrator)
        {
          // Notify the Exchange administrator
          EmailAdministrator(message, null);
        }

        // Write the message to the operating system's event log
        try
        {
          EventLog.WriteEntry(EventLogSourceName, message, EventLogEntryType.Error);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (InvalidOperationException)
        {
        }
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the SMTP server rejected the message.
    /// </summary>
    /// <param name="exception">The exception that was caught after the delivery attempt failed.</param>
    /// <param name="message">The message that the SMTP client tried to send.</param>
    internal static void ReportFailedDelivery(SmtpException exception, Pop3MailMessage message)
    {
      // Only the exception message is included, not the stack trace; the failed message travels as
      // the attachment.
      string reportMessage =
        string.Format("An error occurred while communicating with the Exchange SMTP service.\r\n" +
          "Details: {0}", exception.Message);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage, message);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the SMTP client could not send any message to any
    /// recipient.
    /// </summary>
    /// <param name="message">Message that the client could not send.</param>
    /// <param name="mailbox">Mailbox to check.</param>
    /// <param name="reason">Explanation of why the message could not be sent.</param>
    internal static void ReportFailedDelivery(Pop3Mailbox mailbox, Pop3MailMessage message, string reason)
    {
      string reportMessage = string.Format("TELTANOR Exchange Connector was unable to deliver to any of " +
        "the recipients for the mailbox {0} on server {1}. " +
        "Reason: {2}", mailbox.Name, mailbox.ServerName, reason);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage, message);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the SMTP client could not send the message
    /// to the given recipient.
    /// </summary>
    /// <param name="recipient">Recipient that could not receive the message.</param>
    /// <param name="mailbox">Mailbox with the delivery failure.</param>
    /// <param name="message">Message that the client could not send.</param>
    internal static void ReportFailedDelivery(string recipient, Pop3Mailbox mailbox, Pop3MailMessage message)
    {
      string reportMessage = string.Format("TELTANOR Exchange Connector was unable to send to the following " +
        "recipient:\r\n" +
        "{0}.\r\n" +
        "Please check the delivery configuration for the mailbox {1} on server {2}.",
        recipient, mailbox.Name, mailbox.ServerName);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage, message);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the SMTP client could not send the message
    /// to the given recipient.
    /// </summary>
    /// <param name="recipient">Recipient that could not receive the message.</param>
    /// <param name="mailbox">Mailbox with the delivery failure.</param>
    /// <param name="message">Message that the client could not send.</param>
    /// <param name="response">Response from the SMTP server about what went wrong.</param>
    internal static void ReportFailedDelivery(string recipient, Pop3Mailbox mailbox, Pop3MailMessage message,
      string response)
    {
      // The server response is placed in the text between the recipient and the mailbox, so the
      // administrator sees why the SMTP server rejected that recipient.
      string reportMessage = string.Format("TELTANOR Exchange Connector was unable to send to the following " +
        "recipient:\r\n" +
        "{0}.\r\n" +
        "The response from the SMTP server was: {1}\r\n" +
        "Please check the delivery configuration for the mailbox {2} on server {3}.",
        recipient, response, mailbox.Name, mailbox.ServerName);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage, message);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the DeliverToFolder class encountered an error
    /// while attempting to save a message to disk.
    /// </summary>
    /// <param name="errorMessage">Error message explaining what went wrong.</param>
    internal static void ReportFolderDeliveryFailure(string errorMessage)
    {
      string reportMessage = string.Format("TELTANOR Exchange Connector was unable to deliver to a folder. " +
        "Details:\r\n" +
        "{0}\r\n" +
        "Please check the folder delivery configuration.", errorMessage);
      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the DeliverToFolder class encountered an error
    /// while attempting to save a message to disk.
    /// </summary>
    /// <param name="folder">Folder that the message could not be saved to.</param>
    /// <param name="innerException">Exception thrown while attempting to save the message.</param>
    internal static void ReportFolderDeliveryFailure(string folder, IOException innerException)
    {
      // The IOException is not included in the text; only the folder path and a permissions hint
      // are reported.
      string reportMessage =
        string.Format("TELTANOR Exchange Connector was unable to deliver to the following folder:\r\n" +
          "{0}\r\n" + "Please check the folder delivery configuration and ensure that the folder is writable by the" +
          " account the service is running under.", folder);
      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the DeliverToFolder class does not have
    /// write permission to the specified folder.
    /// </summary>
    /// <param name="folder">Folder that the message could not be saved to.</param>
    /// <param name="innerException">Exception thrown while attempting to save the message.</param>
    internal static void ReportFolderDeliveryFailure(string folder, UnauthorizedAccessException innerException)
    {
      string reportMessage =
        string.Format("TELTANOR Exchange Connector was unable to deliver to the following folder:\r\n" +
          "{0}\r\n" + "The account that the service is running under does not have permission to write to this " +
          "folder.", folder);
      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the POP3 client is not configured to deliver to
    /// any recipients.
    /// </summary>
    /// <param name="mailbox">The mailbox to check.</param>
    internal static void ReportNoRecipients(Pop3Mailbox mailbox)
    {
      // This reports that the download was skipped for this mailbox, not that it failed, because
      // no recipients are configured.
      string reportMessage = string.Format("TELTANOR Exchange Connector did not download from mailbox {0} on " +
        "server {1} because there are no recipients defined. Please select at " +
        "least one recipient.", mailbox.Name, mailbox.ServerName);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Notifies the Exchange administrator that the POP3 client could not detect any recipients
    /// and could not use the ITarget interface to derive the list.
    /// </summary>
    /// <param name="mailbox">Mailbox to check.</param>
    /// <param name="message">Message to check.</param>
    internal static void ReportNoRecipientsDetected(Pop3Mailbox mailbox, Pop3MailMessage message)
    {
      string reportMessage =
        string.Format("TELTANOR Exchange Connector was unable to detect any recipients for a message downloaded " +
          "from mailbox {0} on server {1}.", mailbox.Name, mailbox.ServerName);

      if (Configuration.EmailAdministrator)
      {
        // Notify the Exchange administrator
        EmailAdministrator(reportMessage, message);
      }

      // Write the message to the operating system's event log
      try
      {
        EventLog.WriteEntry(EventLogSourceName, reportMessage, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Reports that TELTANOR Exchange Connector cannot log into the specified mailbox.
    /// </summary>
    /// <param name="mailbox">Mailbox that could not be logged into.</param>
    internal static void ReportFailedLogin(Pop3Mailbox mailbox)
    {
      // The lock covers the check, the record and the report, so concurrent failures for the same
      // mailbox and server produce exactly one report. Other callers wait while the email is being
      // sent.
      lock (FailureHistory.SyncRoot)
      {
        // Only report each failed login once
        if (!FailureHistory.ContainsLogin(mailbox.Name, mailbox.ServerName))
        {
          // Save the fact that this mailbox could not be logged into to avoid
          // spamming the administrator.
          FailureHistory.AddLogin(mailbox.Name, mailbox.ServerName);

          string report = string.Format(
            "TELTANOR Exchange Connector was unable to log into the mailbox " +
              "{0} on server {1}.", mailbox.Name, mailbox.ServerName);

          if (Configuration.EmailAdministrator)
          {
            // Notify the Exchange administrator
            EmailAdministrator(report);
          }

          // Write the message to the operating system's event log
          try
          {
            EventLog.WriteEntry(EventLogSourceName, report, EventLogEntryType.Error);
          }
          catch (System.ComponentModel.Win32Exception)
          {
          }
          catch (InvalidOperationException)
          {
          }
        }
      }
    }

    /// <summary>
    /// Sends a delivery failure report to the Exchange administrator (no message attached).
    /// </summary>
    /// <param name="messageBody">Message body text to send.</param>
    private static void EmailAdministrator(string messageBody)
    {
      EmailAdministrator(messageBody, null);
    }

    /// <summary>
    /// Sends a delivery failure report to the Exchange administrator.
    /// </summary>
    /// <param name="messageBody">Message body text to send.</param>
    /// <param name="message">Message to attach to the report.</param>
    private static void EmailAdministrator(string messageBody, Pop3MailMessage message)
    {
      try
      {
        using (var report = new MailMessage())
        {
          // The administrator address is used as both recipient and sender, so the report needs no
          // separate sender setting.
          report.To.Add(Configuration.AdministratorEmail);
          report.From = new MailAddress(Configuration.AdministratorEmail);
          System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
          System.Reflection.AssemblyName assemblyName = assembly.GetName();

          // computerName starts as null so the catch can tell how far the build got. If
          // UserDomainName throws, nothing was assigned and the name becomes "Unknown machine". If
          // MachineName throws, the domain part is kept and "?" is appended, e.g. "CORP\?".
          string computerName = null;
          try
          {
            computerName = Environment.UserDomainName + @"\";
            computerName += Environment.MachineName;
          }
          catch (InvalidOperationException)
          {
            if (computerName == null)
              computerName = "Unknown machine";
            else
              computerName += "?";
          }

          report.Subject = string.Format("TELTANOR Exchange Connector {0} ({1}) - Delivery Failure Report",
            assemblyName.Version,
            computerName);
          report.Body = messageBody;

          // Transfer ownership of the raw data to the email
          if (message != null)
          {
            // Finalization of the downloaded message is suspended while the report is built and
            // sent, because the attachment reads the file at MessageDataPath and the message's
            // finalizer must not run during that time. It is re-registered only after Send
            // returns.
            System.GC.SuppressFinalize(message);
          }

          // The attachment is added only when a message was passed and IncludeMessageData is set.
          // The body notice is appended before the attach attempt, so it stays in the body even if
          // attaching fails below.
          if (message != null && Configuration.IncludeMessageData)
          {
            report.Body += "\r\n\r\n" + "The message data is attached.";
            try
            {
              // Attach the raw message to the report. This may fail if the
              // message hasn't been saved yet, or if something goes wrong with the disk.
              var attachment = new Attachment(message.MessageDataPath);
              // The attachment is renamed so the administrator receives a .eml file, whatever the
              // name of the file on disk.
              attachment.Name = "Message.eml";
              report.Attachments.Add(attachment);
            }
            catch (IOException ex)
            {
              // An attachment failure is logged and the report is still sent without the message
              // data, so a disk problem does not suppress the notification itself.
              string eventLogMessage =
                string.Format("Unable to an attachment to a delivery failure report.\r\n" +
                  "Details: {0}", ex.Message);

              // Write the message to the operating system's event log
              try
              {
                EventLog.WriteEntry(EventLogSourceName, eventLogMessage, EventLogEntryType.Error);
              }
              catch (System.ComponentModel.Win32Exception)
              {
              }
              catch (InvalidOperationException)
              {
              }
            }
            catch (UnauthorizedAccessException ex)
            {
              string eventLogMessage =
                string.Format("Unable to an attachment to a delivery failure report.\r\n" +
                  "Details: {0}", ex.Message);

              // Write the message to the operating system's event log
              try
              {
                EventLog.WriteEntry(EventLogSourceName, eventLogMessage, EventLogEntryType.Error);
              }
              catch (System.ComponentModel.Win32Exception)
              {
              }
              catch (InvalidOperationException)
              {
              }
            }
          }

          // The report is sent through the same Exchange SMTP host, port and SSL setting used for
          // delivery. If that server is the thing failing, the send lands in the catches below and
          // only the event log entry remains.
          var client = new SmtpClient();
          client.Host = Configuration.ExchangeServer;
          client.Port = Configuration.ExchangeSmtpPort;
          client.EnableSsl = Configuration.ExchangeSmtpUseSsl;
          client.Send(report);

          if (message != null)
          {
            // This restores the finalization that was suspended above, so the message object can
            // be finalized normally again once the report has gone out.
            System.GC.ReRegisterForFinalize(message);
          }
        }
      }
      catch (SmtpException ex)
      {
        // Every failure to email ends in an event log attempt, and log failures are swallowed, so
        // no report method throws these exceptions back into the caller.
        try
        {
          EventLog.WriteEntry(EventLogSourceName, "Unable to email a delivery failure report.\r\n" +
            "Details: " + ex.Message,
            EventLogEntryType.Error);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (InvalidOperationException)
        {
        }
      }
      catch (HttpException ex)
      {
        try
        {
          EventLog.WriteEntry(EventLogSourceName, "Unable to email a delivery failure report.\r\n" +
            "Details: " + ex.Message,
            EventLogEntryType.Error);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (InvalidOperationException)
        {
        }
      }
      catch (IOException ex)
      {
        try
        {
          EventLog.WriteEntry(EventLogSourceName, "Unable to email a delivery failure report.\r\n" +
            "Details: " + ex.Message,
            EventLogEntryType.Error);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (InvalidOperationException)
        {
        }
      }
      catch (AuthenticationException ex)
      {
        try
        {
          EventLog.WriteEntry(EventLogSourceName, "Unable to email a delivery failure report.\r\n" +
            "Details: " + ex.Message,
            EventLogEntryType.Error);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (InvalidOperationException)
        {
        }
      }
    }

    /// <summary>
    /// Reports a fatal error that occurred while trying to load previous download history data from disk.
    /// </summary>
    /// <param name="ex">Exception that occurred.</param>
    public static void ReportCorruptDownloadHistoryFile(Exception ex)
    {
      // CommonApplicationData is the all-users data folder, for example C:\ProgramData, so the
      // message points at the real location on this machine.
      string infoDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      string message =
        string.Format("The download history file is corrupt. Please delete the DownloadHistory.xml file (located " +
          "at {0}\\Contoso Labs\\Exchange Connector), and restart the service. Details:\r\n{1}",
          infoDirectory, ex);
      try
      {
        EventLog.WriteEntry(EventLogSourceName, message, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Reports an IO error that occurred while trying to write a file.
    /// </summary>
    /// <param name="ex">Exception that occurred.</param>
    public static void ReportIOError(IOException ex)
    {
      try
      {
        // Only the exception message is written, with no path context beyond what the message
        // itself contains.
        EventLog.WriteEntry(EventLogSourceName, ex.Message,
          EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Reports a fatal error that occurred while trying to load previous failure history data from disk.
    /// </summary>
    /// <param name="ex">Exception that occurred.</param>
    public static void ReportCorruptFailureHistoryFile(Exception ex)
    {
      string infoDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      string message =
        string.Format("The failure history file is corrupt. Please delete the FailureHistory.xml file (located " +
          "at {0}\\Contoso Labs\\Exchange Connector), and restart the service. Details:\r\n{1}",
          infoDirectory, ex);
      try
      {
        EventLog.WriteEntry(EventLogSourceName, message, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Reports a fatal error that occurred while trying to load configuration.
    /// </summary>
    /// <param name="ex">Exception that occurred.</param>
    public static void ReportCorruptConfigurationFile(Exception ex)
    {
      // These corrupt-file reports go to the event log only. Configuration may be unusable at this
      // point, so no email is attempted.
      string message =
        "The configuration file is corrupt. Please delete the configuration file and re-install the software. Details:\r\n" + ex;
      try
      {
        EventLog.WriteEntry(EventLogSourceName, message, EventLogEntryType.Error);
      }
      catch (System.ComponentModel.Win32Exception)
      {
      }
      catch (InvalidOperationException)
      {
      }
    }
  }
}
