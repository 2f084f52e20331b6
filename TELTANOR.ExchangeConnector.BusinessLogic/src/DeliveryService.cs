/*
 * Downloads messages from one POP3 mailbox and passes each new one to the Exchange SMTP server,
 * optionally saving a copy to a folder first. DeliverMailToSmtp opens and logs in, then feeds
 * messages to ProcessMailMessage until 20 new ones have been fetched. ProcessMailMessage hands
 * each new message to folder delivery and then to DeliverMailMessageToSmtp, which sets recipients
 * either from the mailbox's fixed list or by detecting them in the headers, with a fallback
 * recipient. The instance flags carry one message's SMTP state between these helpers and decide
 * whether its POP3 copy is deleted, recorded in the download history or kept. The static histories
 * are used under their SyncRoot locks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Mail;
using System.Diagnostics;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// One instance serves one mailbox. Its flags are shared by the helper methods of a single
    /// delivery, so one instance must not process two messages at the same time.
    /// </summary>
    public class DeliveryService
    {
        private readonly Pop3Mailbox mailbox;
        /// <summary>
        /// Set when a failure has been reported during the current message's delivery. While it is
        /// true, a successful queue does not clear the message's SMTP failure record.
        /// </summary>
        private bool smtpFailureReported = false;
        /// <summary>
        /// When this is still true after recipients are set and queueing is done, the message stays
        /// on the POP3 server. It is not deleted and not recorded as downloaded.
        /// </summary>
        private bool cancelDelete = false;
        /// <summary>
        /// Only SetRecipientAddress sets this to true, when an auto-detected Exchange recipient is
        /// accepted. If it is still false afterwards, the fallback recipient is tried.
        /// </summary>
        private bool hasSetRecipient = false;
        /// <summary>
        /// True once MAIL FROM has been accepted or a RCPT has succeeded. It is passed into each
        /// SetToAddress call.
        /// </summary>
        private bool hasSetFromAddress = false;

        public DeliveryService(Pop3Mailbox mailbox)
        {
            this.mailbox = mailbox;
        }

        public Pop3Mailbox Mailbox
        {
            get { return mailbox; }
        }

        /// <returns>The value of the DownloadAgainImmediately flag.</returns>
        public bool DeliverMailToSmtp(IPop3Connection pop3Conn)
        {
            try
            {
                if (Configuration.TraceSwitch.TraceVerbose)
                {
                    string s = string.Format("Opening connection for mailbox {0} on server {1}.", mailbox.Name, mailbox.ServerName);
                    Trace.Write(s);
                }

                pop3Conn.Open();

                if (pop3Conn.Login(mailbox.Name, mailbox.Password, pop3Conn.IsAPopSupported))
                {
                    // A successful login clears the mailbox's failed-login record. RemoveLogin
                    // only drops it once it is at least 30 minutes old.
                    lock (FailureHistory.SyncRoot)
                    {
                        if (FailureHistory.ContainsLogin(mailbox.Name, mailbox.ServerName))
                        {
                            FailureHistory.RemoveLogin(mailbox.Name, mailbox.ServerName);
                        }
                    }

                    int messageCount = pop3Conn.GetMessageCount();
                    int downloadCount = 0;

                    if (messageCount > 0)
                    {
                        // Messages are fetched only if there is a fixed recipient list or
                        // auto-detection is on. Otherwise the missing recipients are reported on
                        // each check and nothing is downloaded.
                        if (mailbox.Recipients.Count > 0 || mailbox.AutoDetectRecipients)
                        {
                            Pop3MailMessage[] messages = pop3Conn.GetMessageList();
                            // Messages that were downloaded before do not count toward the limit
                            // of 20, because ProcessMailMessage increments downloadCount only
                            // after a successful fetch.
                            for (int i = 0; i < messages.Length && downloadCount < 20; i++)
                            {
                                Pop3MailMessage mailMessage = messages[i];
                                downloadCount = ProcessMailMessage(mailMessage, pop3Conn, downloadCount);
                            }
                        }
                        else
                        {
                            ErrorReporting.ReportNoRecipients(mailbox);
                        }

                        // Example: 35 messages on the server and 20 new ones downloaded returns
                        // true. With 20 messages on the server the result is false, even if all 20
                        // were downloaded.
                        return downloadCount == 20 && (messageCount > 20);
                    }
                    else
                    {
                        // With no messages on the server, all of this mailbox's download-history
                        // entries are cleared.
                        lock (DownloadHistory.SyncRoot)
                        {
                            DownloadHistory.ClearMailbox(mailbox);
                        }
                    }
                }
                else
                {
                    ErrorReporting.ReportFailedLogin(mailbox);
                }
            }
            catch (Pop3Exception pop3Ex)
            {
                // The first POP3 error is only stored, not reported. A repeat with the same text
                // increments the stored exception's Count, and when Count reaches 3 it reports the
                // error and forgets it. A repeat with different text is reported at once and
                // leaves the stored exception in place.
                lock (ErrorReporting.SyncRoot)
                {
                    if (ErrorReporting.Errors.ContainsKey(mailbox))
                    {
                        Pop3Exception previousException = (Pop3Exception)ErrorReporting.Errors[mailbox];
                        if (previousException.Message == pop3Ex.Message)
                        {
                            // errors occurred with the same message throughout the checks, increment the count.
                            previousException.Count++;
                            if (previousException.Count == 3)
                            {
                                ErrorReporting.ReportDownloadFailure(pop3Ex, mailbox);
                                ErrorReporting.Errors.Remove(mailbox);
                            }
                        }
                        else
                        {
                            ErrorReporting.ReportDownloadFailure(pop3Ex, mailbox);
                        }
                    }
                    else
                    {
                        ErrorReporting.Errors.Add(mailbox, pop3Ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // thrown during shutdown, reset the abort and exit.
                Thread.ResetAbort();
            }
            finally
            {
                // This runs on every exit, including the early batch-limit return and a thread
                // abort.
                if (pop3Conn.IsOpen)
                {
                    pop3Conn.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a message that was downloaded before once it has stayed long enough. Age is the
        /// whole days between today's date and the recorded download date. Example: with messages
        /// kept on the server and DaysToLeaveOnServer 7, a message downloaded 7 days ago is deleted
        /// and one from 6 days ago stays. With LeaveMessagesOnServer off, days is 0 and the message
        /// is deleted on the next check.
        /// </summary>
        private void RemoveMailMessageFromServerIfExpired(Pop3MailMessage message, IPop3Connection pop3Conn, string messageIDString)
        {
            TimeSpan daysSpan;

            lock (DownloadHistory.SyncRoot)
            {
                daysSpan = DateTime.Now.Date - DownloadHistory.GetDownloadDate(messageIDString);
            }

            // With messages kept on the server and DaysToLeaveOnServer 0, this block is skipped,
            // so those messages are never deleted here.
            if (mailbox.DaysToLeaveOnServer > 0 || !mailbox.LeaveMessagesOnServer)
            {
                int days;

                if (mailbox.LeaveMessagesOnServer)
                {
                    days = mailbox.DaysToLeaveOnServer;
                }
                else
                {
                    days = 0;
                }

                if (daysSpan.Days >= days)
                {
                    pop3Conn.DeleteMessage(message);

                    // The history entry is removed together with the server copy, so the ID is no
                    // longer treated as downloaded.
                    lock (DownloadHistory.SyncRoot)
                    {
                        DownloadHistory.Remove(messageIDString);
                    }
                }
            }
        }

        /// <summary>
        /// FolderDelivery throws InvalidOperationException when the delivery folder does not exist.
        /// That is reported once per message ID through the folder failure history. A later success
        /// clears the record. This failure does not stop the SMTP delivery that ProcessMailMessage
        /// runs next.
        /// </summary>
        private void DeliverMailMessageToFolder(Pop3MailMessage message, string messageIDString)
        {
            try
            {
                FolderDelivery.DeliverMessage(mailbox, message);

                lock (FailureHistory.SyncRoot)
                {
                    if (FailureHistory.ContainsFolder(messageIDString))
                    {
                        FailureHistory.RemoveFolder(messageIDString);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                lock (FailureHistory.SyncRoot)
                {
                    if (!FailureHistory.ContainsFolder(messageIDString))
                    {
                        string error = string.Format("The folder {0} is invalid.", Configuration.Folder);
                        ErrorReporting.ReportFailedDelivery(error, mailbox, message);
                        FailureHistory.AddFolder(messageIDString);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one resolved Exchange recipient as RCPT, using its default address. Returns
        /// failures plus one when no default address exists or the server rejects it. Only the
        /// first failure for a message ID is reported, with the SMTP response if a command was
        /// sent; later failures are only counted.
        /// </summary>
        private int SetRecipientAddress(ExchangeRecipient exchangeRecipient, Pop3MailMessage message, SmtpConnection smtpConn, string messageIDString, int failures)
        {
            string defaultEmailAddress = ExchangeServer.GetDefaultEmailAddress(exchangeRecipient.Name);

            bool success = false;
            CommandResult commandResult = null;
            if (defaultEmailAddress != null)
            {
                commandResult = smtpConn.SetToAddress(defaultEmailAddress, hasSetFromAddress);
                if (commandResult.Success)
                {
                    // An accepted RCPT also counts as proof that MAIL FROM is in place.
                    hasSetFromAddress = true;
                    hasSetRecipient = true;
                    success = true;
                }
            }

            if (!success)
            {
                failures++;

                lock (FailureHistory.SyncRoot)
                {
                    if (!FailureHistory.ContainsSmtp(messageIDString))
                    {
                        if (commandResult != null)
                        {
                            ErrorReporting.ReportFailedDelivery(exchangeRecipient.Name, mailbox, message, commandResult.Response);
                        }
                        else
                        {
                            ErrorReporting.ReportFailedDelivery(exchangeRecipient.Name, mailbox, message);
                        }
                        FailureHistory.AddSmtp(messageIDString);
                        smtpFailureReported = true;
                    }
                }
            }

            return failures;
        }

        /// <summary>
        /// Takes recipient addresses from the message headers, optionally also from the Received
        /// field and custom headers. If the message's own From was rejected or empty, it tries
        /// those addresses as MAIL FROM and then the fallback recipient's address. It adds every
        /// Exchange recipient that matches a detected address. At the end it chooses between the
        /// fallback recipient and keeping the message.
        /// </summary>
        private void SetRecipientAddressesWithAutoDetection(Pop3MailMessage message, SmtpConnection smtpConn, string messageIDString)
        {
            // Reset for each message, because only SetRecipientAddress sets it to true.
            hasSetRecipient = false;

            Dictionary<string, string> recipients = message.GetRecipients(mailbox.SearchReceivedField, mailbox.SearchCustomHeaders);

            int failures = 0;
            // This is reported on every attempt, without the failure history. With 0 recipients,
            // the fallback recipient is tried if a from address was accepted. Otherwise failures 0
            // equals Count 0 and the message is kept.
            if (recipients.Count == 0)
            {
                string reason = "Unable to detect any recipients in the message header.";
                if (!mailbox.SearchReceivedField)
                {
                    reason += @" Please try enabling the ""Also search the Received field"" setting in the Mailbox Details dialog, on Recipients tab underneath ""Automatically detect the recipients based on the To, Cc, and Bcc fields"".";
                }
                ErrorReporting.ReportFailedDelivery(mailbox, message, reason);
            }
            else
            {
                string emailAddress;
                foreach (string addr in recipients.Keys)
                {
                    emailAddress = addr;

                    // Each detected address is tried as MAIL FROM until the server accepts one.
                    if (!hasSetFromAddress)
                    {
                        CommandResult result = smtpConn.SetFromAddress(emailAddress);
                        hasSetFromAddress = result.Success;
                    }

                    // One address can map to several Exchange recipients. An address with no match
                    // is skipped without counting a failure.
                    ExchangeRecipientCollection exchangeRecipients = ExchangeServer.GetRecipientsByEmailAddress(emailAddress);

                    if (exchangeRecipients.Count > 0)
                    {
                        foreach (ExchangeRecipient exchangeRecipient in exchangeRecipients)
                        {
                            failures = SetRecipientAddress(exchangeRecipient, message, smtpConn, messageIDString, failures);
                        }
                    }
                }

                // If no from address was accepted, the configured fallback recipient's default
                // address becomes MAIL FROM.
                if (!hasSetFromAddress)
                {
                    if (!string.IsNullOrEmpty(mailbox.UnableToDetectRecipient))
                    {
                        string smtpAddress = ExchangeServer.GetDefaultEmailAddress(mailbox.UnableToDetectRecipient);
                        // Set the from address to the fallback address and try again.
                        CommandResult result = smtpConn.SetFromAddress(smtpAddress);
                        if (result.Success)
                        {
                            hasSetFromAddress = true;
                        }
                        else
                        {
                            // The fallback address is invalid, keep the message on the server.
                            cancelDelete = true;
                            string error = string.Format("The message contained an invalid from address, and the address of the fallback recipient {0} ({1}) was rejected by Exchange.\r\nDetails: {2}", mailbox.UnableToDetectRecipient, smtpAddress, result.Response);
                            ErrorReporting.ReportFailedDelivery(mailbox, message, error);
                        }
                    }
                    else
                    {
                        // With no fallback configured, the failure is reported once per message
                        // ID. On later attempts the message is simply kept.
                        lock (FailureHistory.SyncRoot)
                        {
                            if (FailureHistory.ContainsSmtp(messageIDString))
                            {
                                // keep the message on the server.
                                cancelDelete = true;
                            }
                            else
                            {
                                string smtpError = "Unable to set the from address (MAIL FROM command).";

                                if (smtpConn.LastFromAddressResult != null)
                                {
                                    smtpError += "\r\nDetails: " + smtpConn.LastFromAddressResult.Response;
                                }

                                smtpError += "\r\nAddress: " + message.From;

                                ErrorReporting.ReportFailedDelivery(mailbox, message, smtpError);

                                FailureHistory.AddSmtp(messageIDString);
                                smtpFailureReported = true;

                                // After this first report the message is kept unless the
                                // administrator is emailed with the message data included.
                                if (!Configuration.EmailAdministrator || !Configuration.IncludeMessageData)
                                {
                                    cancelDelete = true;
                                }
                            }
                        }
                    }
                }
            }

            // none of the recipients set in the mail message were detected in Exchange, check the mailbox for a default recipient
            if (!hasSetRecipient && hasSetFromAddress)
            {
                TryDeliverMessageToFallbackRecipient(message, smtpConn, messageIDString);
            }
            else if (failures == recipients.Count)
            {
                cancelDelete = true;
            }
        }

        /// <summary>
        /// Sends a message whose recipients matched nobody in Exchange to the mailbox's
        /// UnableToDetectRecipient. With none configured, it reports once per message ID and keeps
        /// the message unless the administrator email includes the message data. With one
        /// configured, it adds that recipient's default address as RCPT.
        /// </summary>
        private void TryDeliverMessageToFallbackRecipient(Pop3MailMessage message, SmtpConnection smtpConn, string messageIDString)
        {
            if (string.IsNullOrEmpty(mailbox.UnableToDetectRecipient))
            {
                lock (FailureHistory.SyncRoot)
                {
                    if (FailureHistory.ContainsSmtp(messageIDString))
                    {
                        cancelDelete = true;
                    }
                    else
                    {
                        ErrorReporting.ReportNoRecipientsDetected(mailbox, message);

                        FailureHistory.AddSmtp(messageIDString);
                        smtpFailureReported = true;

                        if (!Configuration.EmailAdministrator || !Configuration.IncludeMessageData)
                        {
                            cancelDelete = true;
                        }
                    }
                }
            }
            else
            {
                string defaultEmailAddress = ExchangeServer.GetDefaultEmailAddress(mailbox.UnableToDetectRecipient);

                bool success = false;
                CommandResult commandResult = null;
                if (defaultEmailAddress != null)
                {
                    commandResult = smtpConn.SetToAddress(defaultEmailAddress, hasSetFromAddress);
                    if (commandResult.Success)
                    {
                        // The header and subject marks are added only after the fallback RCPT has
                        // been accepted.
                        if (Configuration.AppendDeliveryFailureHeader)
                        {
                            message.AppendHeader("Exchange-Connector-Status", "Delivery Failure");
                        }

                        if (Configuration.AppendDeliveryFailureSubject)
                        {
                            message.AppendSubject("[Exchange Connector Delivery Failure]");
                        }

                        success = true;
                    }
                }

                // A failed fallback is reported on every attempt. The failure-history entry is
                // added only when missing, and the message is kept.
                if (!success)
                {
                    if (commandResult != null)
                    {
                        ErrorReporting.ReportFailedDelivery(mailbox.UnableToDetectRecipient, mailbox, message, commandResult.Response);
                    }
                    else
                    {
                        ErrorReporting.ReportFailedDelivery(mailbox.UnableToDetectRecipient, mailbox, message);
                    }
                    lock (FailureHistory.SyncRoot)
                    {
                        if (!FailureHistory.ContainsSmtp(messageIDString))
                        {
                            FailureHistory.AddSmtp(messageIDString);
                        }
                    }
                    smtpFailureReported = true;
                    cancelDelete = true;
                }
            }
        }

        /// <summary>
        /// Adds each configured recipient that has an email address as RCPT. Recipients with a null
        /// address are skipped and not counted as failures. The message is kept only when failures
        /// equals the full recipient count. Example: 3 recipients, one with a null address and two
        /// rejected, gives 2 and not 3, so queueing goes ahead.
        /// </summary>
        private void SetRecipientAddressesManually(Pop3MailMessage message, SmtpConnection smtpConn, string messageIDString)
        {
            int failures = 0;
            // only search mailbox recipients
            foreach (IExchangeRecipient recipient in mailbox.Recipients)
            {
                if (recipient.EmailAddress != null)
                {
                    CommandResult result = smtpConn.SetToAddress(recipient.EmailAddress, hasSetFromAddress);
                    if (result.Success)
                    {
                        // An accepted RCPT marks the from address as set for the following
                        // SetToAddress calls.
                        hasSetFromAddress = true;
                    }
                    else
                    {
                        failures++;

                        lock (FailureHistory.SyncRoot)
                        {
                            if (!FailureHistory.ContainsSmtp(messageIDString))
                            {
                                ErrorReporting.ReportFailedDelivery(recipient.Name, mailbox, message, result.Response);

                                FailureHistory.AddSmtp(messageIDString);
                                smtpFailureReported = true;
                            }
                        }
                    }
                }
            }

            if (failures == mailbox.Recipients.Count)
            {
                cancelDelete = true;
            }
        }

        /// <summary>
        /// Delivers one message over a new SMTP connection to Exchange: MAIL FROM, recipients, then
        /// queueing the data file. Afterwards it decides what happens to the POP3 copy. That copy
        /// is deleted or recorded as downloaded only if cancelDelete is still false at the end.
        /// </summary>
        private void DeliverMailMessageToSmtp(Pop3MailMessage message, IPop3Connection pop3Conn, string messageIDString)
        {
            SmtpConnection smtpConn = new SmtpConnection(Configuration.ExchangeServer, Configuration.ExchangeSmtpPort, Configuration.ExchangeSmtpUseSsl);
            // Per-message flags are reset here and after Open, before any recipient step can set
            // them.
            smtpFailureReported = false;

            try
            {
                smtpConn.Open();
                cancelDelete = false;

                // set the from address
                if (message.From.Length > 0)
                {
                    CommandResult result = smtpConn.SetFromAddress(message.From);
                    hasSetFromAddress = result.Success;
                }
                else
                {
                    hasSetFromAddress = false;
                }

                if (mailbox.AutoDetectRecipients)
                {
                    SetRecipientAddressesWithAutoDetection(message, smtpConn, messageIDString);
                }
                else
                {
                    SetRecipientAddressesManually(message, smtpConn, messageIDString);
                }

                bool delivered;

                CommandResult queueMessageResult = null;

                // Queueing is skipped when the recipient steps have already decided to keep the
                // message.
                if (!cancelDelete)
                {
                    queueMessageResult = smtpConn.QueueMessage(message.MessageDataPath);
                    if (queueMessageResult.Success)
                    {
                        delivered = true;

                        // The stored SMTP failure is cleared only if nothing was reported during
                        // this attempt, so a report made just now is not erased.
                        if (!smtpFailureReported)
                        {
                            lock (FailureHistory.SyncRoot)
                            {
                                if (FailureHistory.ContainsSmtp(messageIDString))
                                {
                                    FailureHistory.RemoveSmtp(messageIDString);
                                }
                            }
                        }
                    }
                    else
                    {
                        delivered = false;
                    }
                }
                else
                {
                    delivered = false;
                }

                // An undelivered message is kept and reported unless DeleteRejectedMessages is on
                // and the server rejected the queue with a response starting "550 5.7.1" or "554
                // 5.7.1". Example: with the setting on, "554 5.7.1 ..." lets the message be
                // deleted, while a "452 ..." response keeps it. A null queueMessageResult means
                // queueing was skipped.
                if (!delivered)
                {
                    if (!Configuration.DeleteRejectedMessages)
                    {
                        cancelDelete = true;
                        ReportQueueFailure(messageIDString, queueMessageResult, message);
                    }
                    else if (queueMessageResult == null)
                    {
                        cancelDelete = true;
                        ReportQueueFailure(messageIDString, queueMessageResult, message);
                    }
                    else if (Configuration.DeleteRejectedMessages && !queueMessageResult.Response.StartsWith("550 5.7.1") && !queueMessageResult.Response.StartsWith("554 5.7.1"))
                    {
                        cancelDelete = true;
                        ReportQueueFailure(messageIDString, queueMessageResult, message);
                    }
                }

                if (!cancelDelete)
                {
                    DeleteOrLogMailMessage(message, pop3Conn, messageIDString);
                }

                // A delivery that finishes without an SMTP exception clears any POP3 error stored
                // for this mailbox.
                lock (ErrorReporting.SyncRoot)
                {
                    ErrorReporting.Errors.Remove(mailbox);
                }
            }
            catch (SmtpException smtpEx)
            {
                // An SMTP exception is reported once per message ID.
                lock (FailureHistory.SyncRoot)
                {
                    if (!FailureHistory.ContainsSmtp(messageIDString))
                    {
                        ErrorReporting.ReportFailedDelivery(smtpEx, message);
                        FailureHistory.AddSmtp(messageIDString);
                    }
                }
            }
            finally
            {
                smtpConn.Close();
            }
        }

        /// <summary>
        /// Reports a queue failure once per message ID. The server's response is added when
        /// queueing was attempted.
        /// </summary>
        private void ReportQueueFailure(string messageIDString, CommandResult queueMessageResult, Pop3MailMessage message)
        {
            lock (FailureHistory.SyncRoot)
            {
                if (!FailureHistory.ContainsSmtp(messageIDString))
                {
                    string error = "Unable to queue the message on the SMTP server.";

                    if (queueMessageResult != null)
                    {
                        error += "\r\nDetails: " + queueMessageResult.Response;
                    }

                    ErrorReporting.ReportFailedDelivery(mailbox, message, error);
                    FailureHistory.AddSmtp(messageIDString);
                }
            }
        }

        /// <summary>
        /// Messages that stay on the server are recorded with the current time, so later runs skip
        /// them and RemoveMailMessageFromServerIfExpired can age them. Otherwise the POP3 copy is
        /// deleted.
        /// </summary>
        private void DeleteOrLogMailMessage(Pop3MailMessage message, IPop3Connection pop3Conn, string messageIDString)
        {
            if (mailbox.LeaveMessagesOnServer)
            {
                lock (DownloadHistory.SyncRoot)
                {
                    DownloadHistory.Add(messageIDString, DateTime.Now);
                }
            }
            else
            {
                pop3Conn.DeleteMessage(message);
            }
        }

        /// <summary>
        /// Every history uses the same key: message ID, mailbox name and server name separated by
        /// spaces, e.g. ID 17, mailbox sales and server mail1 give "17 sales mail1". A message
        /// downloaded before is only checked for expiry. A new one is fetched, counted and
        /// delivered.
        /// </summary>
        private int ProcessMailMessage(Pop3MailMessage message, IPop3Connection pop3Conn, int downloadCount)
        {
            string messageIDString = string.Format("{0} {1} {2}", message.ID, mailbox.Name, mailbox.ServerName);

            bool wasPreviouslyDownloaded;

            lock (DownloadHistory.SyncRoot)
            {
                wasPreviouslyDownloaded = DownloadHistory.Contains(messageIDString);
            }

            if (wasPreviouslyDownloaded)
            {
                RemoveMailMessageFromServerIfExpired(message, pop3Conn, messageIDString);
            }
            else
            {
                try
                {
                    pop3Conn.GetMessageData(message);

                    downloadCount++;

                    // Cleared after each successful message fetch.
                    FailureHistory.HasReportedInternetNotAvailable = false;

                    if (Configuration.DeliverToFolder)
                    {
                        DeliverMailMessageToFolder(message, messageIDString);
                    }

                    DeliverMailMessageToSmtp(message, pop3Conn, messageIDString);
                }
                catch (ThreadAbortException)
                {
                    // thrown during shutdown, catch it so we can clean up the file left in the temp directory by disposing the message in the finally block
                }
                finally
                {
                    // Disposal runs for every message that reaches the try. A ThreadAbortException
                    // caught above is raised again after the catch and is reset in
                    // DeliverMailToSmtp.
                    message.Dispose();
                }
            }

            return downloadCount;
        }
    }
}
