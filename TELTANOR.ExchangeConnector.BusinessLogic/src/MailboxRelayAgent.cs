/*
 * Relays one POP3 mailbox per call: it opens a connection, logs in and walks the server's message
 * list. A message absent from DownloadHistory is downloaded and passed to every delivery method
 * from DeliveryMethodFactory. A message already in the history is only checked for deletion once
 * its retention has passed. Login and POP3 errors are logged and, when configured, emailed to the
 * administrator, and login failures are tracked in FailureHistory. The finally block closes and
 * disposes the connection and saves both histories even when an error ends the run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TELTANOR.Components;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MailboxRelayAgent
    {
        public MailboxRelayAgent(Pop3Mailbox mailbox)
        {
            this.Mailbox = mailbox;
        }

        public Pop3Mailbox Mailbox { get; }

        public void RelayMessages(CancellationToken cancellationToken)
        {
            Pop3Connection pop3Conn = new Pop3Connection(this.Mailbox.Name, this.Mailbox.ServerName, this.Mailbox.ServerPort, this.Mailbox.SslMode, this.Mailbox.IgnoreSslTrust, this.Mailbox.Timeout, this.Mailbox.DisableAPop);
            try
            {
                Logger.LogVerbose($"Opening connection for this.Mailbox {Mailbox.Name} on server {Mailbox.ServerName}.");
                pop3Conn.Open(cancellationToken);
                if (pop3Conn.Login(this.Mailbox.Password, cancellationToken))
                {
                    FailureHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Failures.Remove(FailureMethod.Pop3Login);
                    int msgCount = pop3Conn.GetMessageCount(cancellationToken);
                    if (msgCount > 0)
                    {
                        // With no fixed recipients and no auto-detection nothing can be delivered,
                        // so messages stay untouched on the server and the administrator is only
                        // emailed.
                        if (this.Mailbox.Recipients.Count > 0 || this.Mailbox.AutoDetectRecipients)
                        {
                            foreach (Pop3MailMessage message in pop3Conn.GetMessageList(0, cancellationToken))
                            {
                                using (message)
                                {
                                    // A recorded download date sends the message only to the
                                    // expiry check, so it is never delivered again.
                                    DateTime? downloadDate = DownloadHistory.Current.Mailboxes[Mailbox.Name, Mailbox.ServerName].Messages[message.MessageId]?.DownloadDate;
                                    if (downloadDate != null)
                                    {
                                        this.DeleteMessageIfExpired((DateTime)downloadDate, message, pop3Conn, cancellationToken);
                                    }
                                    else
                                    {
                                        pop3Conn.GetMessageData(message, cancellationToken);

                                        // If any delivery method fails, the message is neither
                                        // recorded nor deleted, so the next cycle downloads it and
                                        // delivers it again to every method.
                                        if (this.ProcessMailMessage(message, cancellationToken))
                                        {
                                            if (this.Mailbox.LeaveMessagesOnServer)
                                            {
                                                DownloadHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages.Add(message.MessageId, DateTime.Now);
                                            }
                                            else
                                            {
                                                pop3Conn.DeleteMessage(message, cancellationToken);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string reason = Properties.Resources.DownloadSkippedNoRecipientsMessageFormat(this.Mailbox.Name, this.Mailbox.ServerName);
                            if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                            {
                                EmailNotification.Send(Properties.Resources.DeliveryFailureEmailSubject, reason, false);
                            }
                        }
                    }
                }
                else
                {
                    FailureHistory.Current.Mailboxes[Mailbox.Name, Mailbox.ServerName].Failures.Add(FailureMethod.Pop3Login, DateTime.Now);
                    string reason = Properties.Resources.Pop3LoginErrorMessageFormat(this.Mailbox.Name, this.Mailbox.ServerName);
                    Logger.LogError(reason);
                    if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                    {
                        EmailNotification.Send(Properties.Resources.Pop3LoginErrorEmailSubject, reason, false);
                    }
                }
            }
            catch (Pop3Exception ex)
            {
                // Only Pop3Exception is handled; other exceptions run the finally block and then
                // propagate to the caller.
                string reason = Properties.Resources.Pop3ErrorMessageFormat(this.Mailbox.Name, this.Mailbox.ServerName, ex.Message);
                Logger.LogError(reason);
                if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                {
                    EmailNotification.Send(Properties.Resources.Pop3ErrorEmailSubject, reason, ex, false);
                }
            }
            finally
            {
                if (pop3Conn.IsOpen) pop3Conn.Close(false, cancellationToken);
                // Saving in finally keeps history entries and failure records added before an
                // error.
                DownloadHistory.Current.SaveChanges();
                FailureHistory.Current.SaveChanges();
                pop3Conn.Dispose();
            }
        }

        private bool ProcessMailMessage(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            bool delivered = true;

            IEnumerable<IDeliveryMethod> deliveryMethods = DeliveryMethodFactory.GetDeliveryMethods(this.Mailbox);
            foreach (IDeliveryMethod deliveryMethod in deliveryMethods)
            {
                // Every method runs even after one fails; the result is true only if all
                // succeeded, and also true when the factory returns none.
                if (!deliveryMethod.DeliverMessage(message, cancellationToken))
                {
                    delivered = false;
                }
            }

            return delivered;
        }

        private bool DeleteMessageIfExpired(DateTime downloadDate, Pop3MailMessage message, Pop3Connection pop3Conn, CancellationToken cancellationToken)
        {
            // Counts whole days from the download time to midnight today: a download at 15:00
            // three days ago gives 2 days 9 hours, so Days is 2.
            TimeSpan datePastDownload = DateTime.Now.Date - downloadDate;
            // Deletes when leaving on server has been turned off, or when DaysToLeaveOnServer is
            // positive and reached; 0 keeps messages indefinitely while leaving is on.
            if (!this.Mailbox.LeaveMessagesOnServer || (this.Mailbox.DaysToLeaveOnServer > 0 && datePastDownload.Days >= this.Mailbox.DaysToLeaveOnServer))
            {
                pop3Conn?.DeleteMessage(message, cancellationToken);
                // Returns whether the history entry was removed; RelayMessages ignores this.
                return DownloadHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages.Remove(message.MessageId);
            }

            return false;
        }
    }
}
