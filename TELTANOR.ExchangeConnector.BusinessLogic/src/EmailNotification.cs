/*
 * Builds plain-text notification mails and sends them over SMTP to the Exchange host, port and SSL
 * setting in AppSettings.Current.Delivery. Each public static Send overload funnels into one
 * private helper. That helper builds an instance addressed from and to the administrator address,
 * optionally attaches a downloaded message file and raises priority, then calls the instance Send
 * inside a using block. Each instance owns one MailMessage, which Dispose releases along with its
 * attachments. Send returns false instead of throwing when addresses are missing and for the SMTP,
 * IO, access and authentication errors it catches; caught errors are logged with sender,
 * recipients, subject, attachment sizes and body.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Security.Authentication;
using System.Web;
using System.Runtime.CompilerServices;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.Components.Telemetry;
using System.IO;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    
    public class EmailNotification : IDisposable
    {
        /// <summary>
        /// Used to lock the network resource during mail send, as SMTP provider is not thread safe.
        /// </summary>
        [NonSerialized]
        private static readonly object syncRoot = new object();

        private readonly MailMessage mailMessage = new MailMessage();
        /// <summary>
        /// With a blank or unparsable administrator address, Send() later returns false without
        /// contacting the server.
        /// </summary>
        public EmailNotification(string subject, string messageText) : this(AppSettings.Current.AdministratorEmail, AppSettings.Current.AdministratorEmail, subject, messageText)
        {
        }

        /// <summary>
        /// A non-null exception replaces the body with messageText, a CRLF and the full telemetry
        /// report for that exception.
        /// </summary>
        public EmailNotification(string subject, string messageText, Exception exception) : this(AppSettings.Current.AdministratorEmail, AppSettings.Current.AdministratorEmail, subject, messageText)
        {
            if (exception != null)
            {
                TelemetryReport telemetryReport = new TelemetryReport(TelemetryReportSeverity.Full, true, exception, false);
                mailMessage.Body = messageText + "\r\n" + telemetryReport.ToString();
            }
        }

        public EmailNotification(string fromAddress, string toAddress, string subject, string messageText)
        {
            // Bad addresses are swallowed, leaving From null or To empty, which Send() checks
            // before sending.
            if (!String.IsNullOrWhiteSpace(fromAddress))
            {
                try
                {
                    mailMessage.From = new MailAddress(fromAddress);
                }
                catch (FormatException)
                {
                    // Ignore bad addresses.
                }
            }

            if (!String.IsNullOrWhiteSpace(toAddress))
            {
                try
                {
                    // MailAddressCollection.Add accepts a comma-separated list, so the setting can
                    // name several recipients.
                    mailMessage.To.Add(toAddress);
                }
                catch (FormatException)
                {
                    // Ignore bad addresses.
                }
            }

            mailMessage.Body = messageText;
            ProcessTelemetryCollector processTelemetry = new ProcessTelemetryCollector(true);
            // subject is a format string whose {0} becomes the collector's ComputerName, so
            // 'Failure on {0}' on HOST1 gives 'Failure on HOST1'; literal braces must be doubled
            // or String.Format throws FormatException.
            mailMessage.Subject = String.Format(subject, processTelemetry.ComputerName);
        }

        public string Subject
        {
            get { return mailMessage.Subject; }
            set { mailMessage.Subject = value; }
        }

        public string MessageText
        {
            get { return mailMessage.Body; }
            set { mailMessage.Body = value; }
        }

        public bool IsHighPriority
        {
            get { return mailMessage.Priority == MailPriority.High; }
            set 
            { 
                // false always maps to Normal, never to Low.
                if (value)
                    mailMessage.Priority = MailPriority.High;
                else
                    mailMessage.Priority = MailPriority.Normal;
            }
        }

        private static bool Send(string subject, string messageText, Pop3MailMessage messageToAttach, Exception exception, bool isHighPriority)
        {
            // Disposing at the end of the using block releases the MailMessage and the attached
            // file's stream, whether Send returns or throws.
            using (EmailNotification notification = new EmailNotification(subject, messageText, exception))
            {
                if (messageToAttach != null)
                {
                    // AttachMessageData swallows file errors, so the notification still goes out
                    // without the attachment.
                    notification.AttachMessageData(messageToAttach.MessageDataPath);
                }

                if (isHighPriority)
                {
                    notification.IsHighPriority = true;
                }

                return notification.Send();
            }
        }

        public static bool Send(string subject, string messageText, Exception exception, bool isHighPriority)
        {
            return Send(subject, messageText, null, exception, isHighPriority);
        }

        public static bool Send(string subject, string messageText, Pop3MailMessage messageToAttach, bool isHighPriority)
        {
            return Send(subject, messageText, messageToAttach, null, isHighPriority);
        }

        public static bool Send(string subject, string messageText, bool isHighPriority)
        {
            return Send(subject, messageText, null, null, isHighPriority);
        }

        public bool Send()
        {
            // Sends nothing when the constructor left no valid sender or recipient.
            if (mailMessage.From != null && mailMessage.To.Count > 0)
            {
                try
                {
                    using (SmtpClient smtp = new SmtpClient())
                    {
                        smtp.Host = AppSettings.Current.Delivery.ExchangeServerName;
                        smtp.Port = AppSettings.Current.Delivery.ExchangeSmtpPort;
                        smtp.EnableSsl = AppSettings.Current.Delivery.ExchangeSmtpUseSsl;

                        // Handle SSL/TLS certificate validation issues
                        if (AppSettings.Current.Delivery.ExchangeSmtpIgnoreSslTrust)
                        {
                            // ServerCertificateValidationCallback is process-wide, so the lock
                            // stops concurrent sends from interleaving their change and restore of
                            // it.
                            lock (syncRoot)
                            {
                                // Captured before IgnoreSslTrust runs so the finally block
                                // restores it even when smtp.Send throws.
                                var defaultCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
                                try
                                {
                                    if (AppSettings.Current.Delivery.ExchangeSmtpIgnoreSslTrust)
                                    {
                                        Components.CertificateValidation.IgnoreSslTrust();
                                    }
                                    smtp.Send(mailMessage);
                                }
                                finally
                                {
                                    if (AppSettings.Current.Delivery.ExchangeSmtpIgnoreSslTrust)
                                    {
                                        System.Net.ServicePointManager.ServerCertificateValidationCallback = defaultCallback;
                                    }
                                }
                            }
                        }
                        else
                        {
                            smtp.Send(mailMessage);
                        }
                    }
                }
                catch (Exception ex) when (ex is SmtpException || ex is HttpException || ex is IOException || 
                                         ex is UnauthorizedAccessException || ex is AuthenticationException)
                {
                    // Only the exception types in the filter become a logged false; any others
                    // propagate. Attachments are listed as name and stream length joined by '; ',
                    // e.g. 'Message.eml (2048 bytes)'.
                    string attachStatus = string.Join("; ", mailMessage.Attachments.Select(a => 
                        $"{a.Name} ({a.ContentStream.Length} bytes)"));
                    string reason = Resources.EmailNotificationFailureMessageFormat(mailMessage.From, mailMessage.To, 
                        mailMessage.Subject, attachStatus, mailMessage.Body);
                    Logger.LogException(reason, ex);
                    return false;
                }
                
                return true;
            }

            return false;
        }

        private void AttachMessageData(string messageDataPath)
        {
            try
            {
                // The file at messageDataPath is read through the attachment until mailMessage is
                // disposed; recipients always see it named Message.eml.
                var attachment = new Attachment(messageDataPath);
                attachment.Name = "Message.eml";
                mailMessage.Attachments.Add(attachment);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Can't attach, but that should not be an error since we have an reported earlier.
            }
        }

        public void Dispose()
        {
            mailMessage?.Dispose();
        }
    }
}
