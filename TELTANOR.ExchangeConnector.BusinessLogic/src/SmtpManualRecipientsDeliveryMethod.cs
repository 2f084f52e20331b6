/*
 * Delivers a POP3 message over SMTP to the mailbox's configured recipient list rather than to the
 * message's own addressees. The sender is first tried as the message's From address, falling back
 * to the recipient addresses when the server refuses it. Each recipient is then offered to the
 * shared SMTP connection, and refusals are collected as readable failure texts instead of stopping
 * the loop.
 */
using System.Linq;
using System.Threading;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class SmtpManualRecipientsDeliveryMethod : SmtpDeliveryMethod
    {
        public SmtpManualRecipientsDeliveryMethod(Pop3Mailbox mailbox, SmtpConnection smtpConnection)
            : base (mailbox, smtpConnection)
        {
        }

             public override MessageSenderDeliveryResult SetSenderAddress(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            MessageSenderDeliveryResult senderResult = SetSenderFromAddress(message.From, cancellationToken);

            // The fallback runs only when the From address was refused; the same result object is
            // passed in so the helper can update it.
            if (!senderResult.SenderAccepted)
            {
                var recipients = Mailbox.Recipients.Select(r => r.EmailAddress);
                SetSenderFromRecipients(recipients, senderResult, cancellationToken);                
            }

            return senderResult;
        }

         public override MessageRecipientDeliveryResult SetRecipientAddresses(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            MessageRecipientDeliveryResult recipientsResult = new MessageRecipientDeliveryResult();

            foreach (Recipient recipient in Mailbox.Recipients)
            {
                // A recipient without an address is never offered to the server and is reported by
                // name as a failure.
                if (recipient.EmailAddress != null)
                {
                    // This is set for any recipient that has an address, even one the server then
                    // rejects.
                    recipientsResult.HasValidRecipients = true;
                    CommandResult result = SmtpConnection.SetToAddress(recipient.EmailAddress, cancellationToken);

                    if (result.Success)
                    {
                        recipientsResult.AnyRecipientsAccepted = true;
                    }
                    else
                    {                        
                        string recipientResult =
                            "TELTANOR Exchange Connector was unable to send to the following recipient: " + recipient.EmailAddress +
                            "\r\nThe response from the SMTP server was: " + result.Response +
                            "\r\nPlease check the delivery configuration for the mailbox " + Mailbox.Name + " on server " + Mailbox.ServerName + ".";

                        recipientsResult.RecipientFailures.Add(recipientResult);
                    }
                }
                else
                {
                    string recipientResult =
                            "TELTANOR Exchange Connector was unable to send to the following recipient: " + recipient.Name +
                            "\r\nThe recipient has no valid email address in Active Directory or Exchange. Ensure that the recipient is a valid Exchange user and that they have a default email address.";

                    recipientsResult.RecipientFailures.Add(recipientResult);
                }
            }

            // An empty recipient list gives false even with no failures; three recipients with one
            // rejected also gives false.
            recipientsResult.AllRecipientsAccepted = Mailbox.Recipients.Count > 0 && recipientsResult.RecipientFailures.Count == 0;
            return recipientsResult;
        }
    }
}
