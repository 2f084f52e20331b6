namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Mail;
    using System.Security;
    using System.Threading;
    using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
    using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
    using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

    /// <summary>
    /// Implements message deilvery via an SMTP server.
    /// </summary>
    public abstract class SmtpDeliveryMethod : IDeliveryMethod
    {
        #region Public Members

        /// <summary>
        /// Sets the message sender to use when delivering the specified message.
        /// </summary>
        /// <param name="message">
        /// The message to set the sender address for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of attempting to set the message sender.
        /// </returns>
        public abstract MessageSenderDeliveryResult SetSenderAddress(Pop3MailMessage message, CancellationToken cancellationToken);

        /// <summary>
        /// Sets the message recipient addresses to use when delivering the specified message. 
        /// </summary>
        /// <param name="message">
        /// The message to set recipient addresses for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of attempting to set the message recipients.
        /// </returns>
        public abstract MessageRecipientDeliveryResult SetRecipientAddresses(Pop3MailMessage message, CancellationToken cancellationToken);

        #endregion

        #region Protected Members

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpDeliveryMethod"/> class.
        /// </summary>
        /// <param name="mailbox">
        /// The <see cref="Pop3Mailbox"/> that this <see cref="SmtpDeliveryMethod"/> is processing messages for.
        /// </param>
        /// <param name="smtpConnection">
        /// The <see cref="SmtpConnection"/> to use to communicate with the SMTP server.
        /// </param>
        protected SmtpDeliveryMethod(Pop3Mailbox mailbox, SmtpConnection smtpConnection)
        {
            // The connection is shared: DeliverMessage opens and closes it for each message, so
            // the derived classes can only use it within that call.
            this.Mailbox = mailbox;
            this.SmtpConnection = smtpConnection;
        }

        /// <summary>
        /// Gets the <see cref="Pop3Mailbox"/> that this <see cref="SmtpDeliveryMethod"/> is
        /// processing messages for.
        /// </summary>
        protected Pop3Mailbox Mailbox { get; }

        /// <summary>
        /// Gets the <see cref="SmtpConnection"/> to use to communicate with the SMTP server.
        /// </summary>
        protected SmtpConnection SmtpConnection { get; }

        /// <summary>
        /// Sets the message sender to use when delivering the specified message.
        /// </summary>
        /// <param name="from">
        /// The from address specified in the message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of attempting to set the message sender.
        /// </returns>
        protected MessageSenderDeliveryResult SetSenderFromAddress(string from, CancellationToken cancellationToken)
        {
            var result = new MessageSenderDeliveryResult();

            // Use from address if it was found.
            if (from.Length > 0)
            {
                result.HasValidSender = true;
                var commandResult = this.SmtpConnection.SetFromAddress(from, cancellationToken);
                result.SenderAccepted = commandResult.Success;
                if (!result.SenderAccepted)
                {
                    // From address is not valid.
                    var failureReason = "A message in the mailbox " + this.Mailbox.Name + " on server " + this.Mailbox.ServerName + " contained an invalid from address (" + from + ").\r\nDetails: " + commandResult.Response;
                    result.SenderFailures.Add(failureReason);
                }
            }
            else
            {
                result.HasValidSender = false;
                var failureReason = "A message in the mailbox " + this.Mailbox.Name + " on server " + this.Mailbox.ServerName + " contained a blank from address.";
                result.SenderFailures.Add(failureReason);
            }

            return result;
        }

        /// <summary>
        /// Sets the message sender to use the first recipient of the message.
        /// </summary>
        /// <param name="recipients">
        /// The message recipients.
        /// </param>
        /// <param name="deliveryResult">
        /// The <see cref="MessageSenderDeliveryResult"/> to track the result of attempting to set the message sender.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <remarks>
        /// It is up to the caller to handle exceptions thrown by this method.
        /// </remarks>
        protected void SetSenderFromRecipients(IEnumerable<string> recipients, MessageSenderDeliveryResult deliveryResult, CancellationToken cancellationToken)
        {
            // Each non-null recipient is tried in turn as the sender until one is accepted; every
            // rejection is recorded, and SenderAccepted keeps the last outcome.
            foreach (var recipient in recipients)
            {
                if (recipient != null)
                {
                    var commandResult = this.SmtpConnection.SetFromAddress(recipient, cancellationToken);
                    deliveryResult.SenderAccepted = commandResult.Success;
                    if (deliveryResult.SenderAccepted)
                    {
                        break;
                    }
                    else
                    {
                        var failureReason = "A message in the mailbox " + this.Mailbox.Name + " on server " + this.Mailbox.ServerName + " contained an invalid from address. The recipient address " + recipient + " was used instead, but it was rejected by the SMTP server. " + Environment.NewLine + "Details: " + commandResult.Response;
                        deliveryResult.SenderFailures.Add(failureReason);
                    }
                }
            }
        }

        /// <summary>
        /// Delivers the specified message.
        /// </summary>
        /// <param name="message">
        /// The message to deliver.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that delivery of the message should be cancelled.
        /// </param>
        /// <returns>
        /// A value indicating whether the message was successfully delivered.
        /// </returns>
        /// <remarks>
        /// This method also logs any failures.
        /// </remarks>
        public bool DeliverMessage(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            try
            {
                // Open the connection to the SMTP server.
                this.SmtpConnection.Open(cancellationToken);

                var senderDeliveryResult = this.SetSenderAddress(message, cancellationToken);

                // When the sender is finally accepted, earlier failed attempts are only logged as
                // warnings, while the error path below also e-mails the administrator.
                if (senderDeliveryResult.SenderAccepted)
                {
                    // Log any sender failures.
                    foreach (var failureReason in senderDeliveryResult.SenderFailures)
                    {
                        var logMessage = Resources.SmtpSenderErrorMessageFormat(failureReason);
                        Logger.LogWarning(logMessage);
                    }

                    var recipientDeliveryResult = this.SetRecipientAddresses(message, cancellationToken);
                    // Each recipient failure is logged and e-mailed on its own, so a message with
                    // several bad recipients produces several notifications.
                    if (!recipientDeliveryResult.AllRecipientsAccepted)
                    {
                        // Log any recipient errors.
                        foreach (var failureReason in recipientDeliveryResult.RecipientFailures)
                        {
                            string logMessage;
                            if (recipientDeliveryResult.AnyRecipientsAccepted)
                            {
                                logMessage = Resources.SmtpRecipientErrorMessageFormat(failureReason);
                            }
                            else
                            {
                                logMessage = Resources.SmtpAllRecipientsErrorMessageFormat(failureReason);
                            }

                            Logger.LogError(logMessage);
                            if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                            {
                                if (AppSettings.Current.DeliveryFailures.IncludeMessageData)
                                {
                                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, message, false);
                                }
                                else
                                {
                                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, false);
                                }
                            }
                        }
                    }

                    // DATA is only sent when at least one RCPT TO succeeded, since the server
                    // rejects DATA without a valid recipient.
                    if (recipientDeliveryResult.AnyRecipientsAccepted)
                    {
                        // Only queue the message if it was accepted by at least one recipient.
                        var queueMessageResult = this.QueueMessage(message, cancellationToken);

                        if (queueMessageResult.MessageQueued || (queueMessageResult.MessageRejected && AppSettings.Current.DeliveryFailures.RejectedMessages.DeleteRejectedMessages))
                        {
                            // Delete the message from the failure log file if it was successfully queued (or rejected and configured to 
                            // discard rejected messages).
                            // Only do this if all recipients were successfully sent.
                            if (recipientDeliveryResult.AllRecipientsAccepted && FailureHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages[message.MessageId] != null)
                            {
                                FailureHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages[message.MessageId].Failures.Remove(FailureMethod.Smtp);
                            }
                        }
                        else
                        {
                            // Log the queue failure.
                            var logMessage = Resources.SmtpQueueErrorMessageFormat(this.Mailbox.Name, this.Mailbox.ServerName, queueMessageResult.QueueFailureReason);
                            Logger.LogError(logMessage);
                            if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                            {
                                if (AppSettings.Current.DeliveryFailures.IncludeMessageData)
                                {
                                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, message, false);
                                }
                                else
                                {
                                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, false);
                                }
                            }
                        }

                        if (queueMessageResult.MessageQueued)
                        {
                            // Return success if the message was put in the Queue.
                            return true;
                        }
                        else if (queueMessageResult.MessageRejected && AppSettings.Current.DeliveryFailures.RejectedMessages.DeleteRejectedMessages)
                        {
                            // Return success if the message was rejected and user has configured to discard the message.
                            return true;
                        }
                    }
                }
                else
                {
                    // Log the error and email administrator using Resource file
                    foreach (var failureReason in senderDeliveryResult.SenderFailures)
                    {
                        var logMessage = Resources.SmtpSenderErrorMessageFormat(failureReason);
                        Logger.LogError(logMessage);
                        if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                        {
                            if (AppSettings.Current.DeliveryFailures.IncludeMessageData)
                            {
                                EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, message, false);
                            }
                            else
                            {
                                EmailNotification.Send(Resources.DeliveryFailureEmailSubject, logMessage, false);
                            }
                        }
                    }

                }
            }
            catch (SmtpException ex)
            {
                // Add returns 1 only the first time this failure is recorded for the message, so
                // repeated retries do not flood the log or the administrator's mailbox.
                if (FailureHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Smtp, DateTime.Now) == 1)
                {
                    // Only log the failures if the error message has not been logged before.
                    Logger.LogException(Resources.SmtpErrorMessage, ex);
                    // This notification is sent without checking the EmailAdministrator setting.
                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, Resources.SmtpErrorMessage, ex, false);
                }

                return false;
            }
            finally
            {
                // Close the connection to the SMTP server.
                this.SmtpConnection.Close(false, cancellationToken);
            }

            // Add this failure to the Failure Log file.
            FailureHistory.Current.Mailboxes[this.Mailbox.Name, this.Mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Smtp, DateTime.Now);
            // Every path that reaches here counts as a failure: sender rejected, no recipients
            // accepted, or queueing failed.
            return false;
        }

        /// <summary>
        /// Queues a message on the SMTP server.
        /// </summary>
        /// <param name="message">
        /// The message to queue.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of queueing the message.
        /// </returns>
        public MessageQueueDeliveryResult QueueMessage(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            QueueMessageCommandResult queueMessageResult;

            try
            {
                // Open the temporary file for the message data.
                using (var fileStream = new FileStream(message.MessageDataPath, FileMode.Open, FileAccess.Read))
                {
                    // Queue the message on the SMTP server.
                    queueMessageResult = this.SmtpConnection.QueueMessage(fileStream, cancellationToken);
                }
            }
            catch (IOException exception)
            {
                // IOException comes both from opening the file and from the network write, so both
                // are reported as DATA failures.
                throw new SmtpException("An error occurred while communicating with the SMTP server: " + exception.Message + Environment.NewLine + "Command: DATA", exception);
            }
            catch (SecurityException exception)
            {
                var logMessage = "Unable to read from the temporary file " + message.MessageDataPath + ".";
                throw new SmtpException(logMessage, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                var logMessage = "Unable to read from the temporary file " + message.MessageDataPath + ".";
                throw new SmtpException(logMessage, exception);
            }

            // Update the result.
            var result = new MessageQueueDeliveryResult
                         {
                             MessageQueued = queueMessageResult.Success
                         };
            if (!result.MessageQueued)
            {
                // Rejection is only looked at when queueing failed; a message discarded as spam
                // under DeleteRejectedMessages keeps the bare server reply as its reason.
                result.MessageRejected = queueMessageResult.IsMessageRejectedAsSpam;
                result.QueueFailureReason = queueMessageResult.Response;
                if (!result.MessageRejected || !AppSettings.Current.DeliveryFailures.RejectedMessages.DeleteRejectedMessages)
                {
                    var logMessage = "Unable to queue the message on the SMTP server. " + Environment.NewLine + "Details: " + queueMessageResult.Response;
                    result.QueueFailureReason = logMessage;
                }
            }

            return result;
        }
        #endregion
    }
}
