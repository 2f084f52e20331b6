/*
 * Delivers a POP3 message over SMTP by taking the sender and recipients from the message's own
 * headers rather than from fixed settings. SetSenderAddress tries the From address, then addresses
 * gathered from the recipient headers, then the mailbox's fallback recipients.
 * SetRecipientAddresses matches each header address against Active Directory mail recipients and
 * sends a recipient command for each match. If nothing is accepted, it turns to the fallback
 * recipients and can tag the message. Both methods issue commands on the same SmtpConnection and
 * report problems as readable failure texts in their result objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using TELTANOR.Components.Exchange.Ldap;

namespace TELTANOR.ExchangeConnector.BusinessLogic {
    /// <summary>
    /// Smtp Delivery method that tries to resolve senders and recipients from To,Cc,Bcc fields.
    /// </summary>
    public class SmtpAutoRecipientsDeliveryMethod : SmtpDeliveryMethod {
        public SmtpAutoRecipientsDeliveryMethod( Pop3Mailbox mailbox, SmtpConnection smtpConnection ) : base( mailbox, smtpConnection ) {
        }

        public override MessageSenderDeliveryResult SetSenderAddress( Pop3MailMessage message, CancellationToken cancellationToken ) {
            // The same result object is passed to the later steps, so they update its flags and
            // failure list instead of replacing them.
            MessageSenderDeliveryResult result = SetSenderFromAddress( message.From, cancellationToken );

            if ( !result.SenderAccepted ) {
                //As a last resort, attempt to parse the recipients for a possible from address.
                ISet<string> recipients = message.GetRecipients( Mailbox.SearchReceivedField, Mailbox.SearchCustomHeaders );
                SetSenderFromRecipients( recipients, result, cancellationToken );
                // Fallback senders are tried only when From and every header address were rejected
                // and the mailbox enables fallbacks.
                if ( !result.SenderAccepted && Mailbox.UseFallbackRecipients ) {
                    foreach ( Recipient fallbackRecipient in Mailbox.FallbackRecipients ) {
                        CommandResult senderResult = SmtpConnection.SetFromAddress( fallbackRecipient.EmailAddress, cancellationToken );
                        // Each attempt overwrites SenderAccepted, and the loop stops at the first
                        // accepted fallback, so any later fallbacks are never tried.
                        result.SenderAccepted = senderResult.Success;
                        if ( result.SenderAccepted ) {
                            break;
                        }
                        string message1 = "The message contained an invalid from address (" + message.From + "), and the address of the fallback recipient " + fallbackRecipient.Name + " (" + fallbackRecipient.EmailAddress + ") was rejected by Exchange.\r\nDetails: " + senderResult.Response;
                        result.SenderFailures.Add( message1 );
                    }
                }
            }

            return result;
        }

        public override MessageRecipientDeliveryResult SetRecipientAddresses( Pop3MailMessage message, CancellationToken cancellationToken ) {
            var result = new MessageRecipientDeliveryResult();
            ISet<string> recipients = message.GetRecipients( Mailbox.SearchReceivedField, Mailbox.SearchCustomHeaders );

            // With no header recipients, no lookup happens, and the failure text suggests the
            // Received-field option when it is off.
            if ( recipients.Count == 0 ) {
                result.HasValidRecipients = false;
                string message1 = @"Unable to detect any recipients in the message header.";
                if ( !Mailbox.SearchReceivedField ) {
                    message1 +=
                        " Please try enabling the \"Also search the Received field\" setting in the Mailbox Details dialog, on Recipients tab underneath \"Automatically detect the recipients based on the To, Cc, and Bcc fields\".";
                }
                result.RecipientFailures.Add( message1 );
            }
            else {
                // A new ActiveDirectory is created on each call. Addresses are compared with ==,
                // which is an exact, case-sensitive match. A header address with no match adds no
                // failure text.
                var activeDirectory = new ActiveDirectory();
                foreach ( string emailAddress in recipients ) {
                    var matchingRecipients = activeDirectory.MailRecipients.Where( e => e.EmailAddress == emailAddress ).ToList();
                    if ( matchingRecipients.Count > 0 ) {
                        foreach ( ExchangeRecipient exchangeRecipient in matchingRecipients ) {
                            string smtpAddress = exchangeRecipient.EmailAddress;
                            if ( smtpAddress != null ) {
                                // An address counts as valid once it matches in Active Directory,
                                // even if the SMTP server then refuses it.
                                result.HasValidRecipients = true;
                                CommandResult commandResult = SmtpConnection.SetToAddress( smtpAddress, cancellationToken );
                                if ( commandResult.Success ) {
                                    result.AnyRecipientsAccepted = true;
                                }
                                else {
                                    string message1 =
                                        "TELTANOR Exchange Connector was unable to send to the following recipient: " +
                                        emailAddress + "\r\nThe response from the SMTP server was: " +
                                        commandResult.Response +
                                        "\r\nPlease check the delivery configuration for the mailbox " +
                                        Mailbox.Name + " on server " + Mailbox.ServerName + ".";
                                    result.RecipientFailures.Add( message1 );
                                }
                            }
                        }
                    }
                }
            }

            // This is true only when recipients were found and no refusal was recorded. For
            // example, 3 header addresses of which 1 matches and is accepted gives true, because
            // the 2 unmatched ones add no failure text.
            result.AllRecipientsAccepted = recipients.Count > 0 && result.RecipientFailures.Count == 0;

            // Fallbacks are used whenever nothing was accepted, including the case with no
            // detected recipients. Unlike the sender loop, every fallback is tried.
            if ( !result.AnyRecipientsAccepted ) {
                if ( Mailbox.UseFallbackRecipients && Mailbox.FallbackRecipients.Count > 0 ) {
                    foreach ( Recipient fallbackRecipient in Mailbox.FallbackRecipients ) {
                        CommandResult deliveryResult = SmtpConnection.SetToAddress( fallbackRecipient.EmailAddress, cancellationToken );
                        if ( deliveryResult.Success ) {
                            // Tagging happens inside the loop, once for each accepted fallback.
                            if ( Mailbox.AppendDeliveryFailureHeader ) {
                                message.AppendHeader( "Exchange-Connector-Status", "Delivery Failure" );
                            }
                            if ( Mailbox.AppendDeliveryFailureSubject ) {
                                message.AppendSubject( "[Exchange Connector Delivery Failure]" );
                            }
                            result.AnyRecipientsAccepted = true;
                        }
                        else {
                            string message1 = "TELTANOR Exchange Connector was unable to deliver to any of the recipients for the mailbox " +
                                Mailbox.Name + " on server " +
                                Mailbox.ServerName + ". The address of the fallback recipient " + fallbackRecipient.Name + " (" + fallbackRecipient.EmailAddress + ") was rejected by Exchange.\r\nDetails: " + deliveryResult.Response;
                            result.RecipientFailures.Add( message1 );
                        }
                    }
                }
                else {
                    // This branch also runs when fallbacks are enabled but the list is empty.
                    string message1 = "TELTANOR Exchange Connector was unable to deliver to any of the recipients for the mailbox " +
                       Mailbox.Name + " on server " +
                       Mailbox.ServerName + ". No fallback recipient is set for this mailbox. Consider setting a fallback recipient.";
                    result.RecipientFailures.Add( message1 );
                }
            }

            // AllRecipientsAccepted is not recomputed after the fallback step, so it still
            // reflects only the header recipients.
            return result;
        }
    }
}
