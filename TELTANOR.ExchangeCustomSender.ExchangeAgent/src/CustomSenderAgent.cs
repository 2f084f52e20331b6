/*
 * A routing transport agent that replaces a message's envelope and header From address with
 * another address. That address comes from a custom header or from a [FROM:] segment in the
 * subject. For each categorized message, the handler finds the wanted address and uses
 * ExchangeAddressResolver to check that it and the current sender are both in the wanted address's
 * owner list. It then checks or registers a licence for that owner, and only after that rewrites
 * the addresses. For meeting requests and cancellations it also rewrites the ORGANIZER inside a
 * base64 text/calendar MIME part. The licence limit is computed once in the constructor and shared
 * by every message this instance handles.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.ExchangeCustomSender.BusinessLogic;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    public class CustomSenderAgent : RoutingAgent
    {
        private readonly ActivationService activationService = new ActivationService();
        /// <summary>
        /// Upper bound on how many users IsUserLicensed may register automatically. It is set once
        /// in the constructor and stays at its default 0 when activation throws before a value is
        /// assigned.
        /// </summary>
        private readonly int totalLicensedUsers;

        private const string MeetingCanceledMessageClass = "IPM.Schedule.Meeting.Canceled";
        private const string MeetingRequestMessageClass = "IPM.Schedule.Meeting.Request";

        /// <summary>
        /// Used with Singleline, this captures the body of the first MIME part whose Content-Type
        /// is text/calendar. The body is the text between the blank line after that part's headers
        /// and the next blank line followed by a boundary marker. The capture is later decoded as
        /// base64, so a body in another transfer encoding makes the decode throw.
        /// </summary>
        private const string VCalendarMimeRegex =
            "\r\n\r\n--.+?Content-Type: text/calendar;.+?\r\n\r\n(.+?)\r\n\r\n--";

        /// <summary>
        /// Captures the address after MAILTO: on the ORGANIZER line of the decoded calendar text.
        /// The lazy .+? ends the capture at the first CRLF.
        /// </summary>
        private const string VCalendarOrganizerRegex = "\r\nORGANIZER;.+?:MAILTO:(.+?)\r\n";

		public CustomSenderAgent()
        {
            Tracing.TraceInformation("Initializing Exchange Custom Sender Transport Agent.");

            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                // Initialize must run before ActivationProduct is read. Any failure lands in the
                // catch blocks below, and the limit then stays 0 unless it was already assigned.
                activationService.Initialize(executingAssembly);

                if (activationService.ActivationProduct.IsActivated)
                {
                    // For an activated product the limit is the sum of UserCount over all
                    // licences; for example, licences for 25 and 10 users give 35.
                    totalLicensedUsers = activationService.ActivationProduct.UserLicences.Sum(u => u.UserCount);
                }
                else if (activationService.ActivationProduct.DaysRemaining > 0)
                {
                    Tracing.TraceInformation("Exchange Custom Sender is running in 30-day trial mode.");
                    // While DaysRemaining is above 0 without activation, the limit is fixed at 10.
                    // After that it is 0, so no new user can be registered, although users already
                    // in LicensedUserCollection still pass.
                    totalLicensedUsers = 10;
                }
                else
                {
                    totalLicensedUsers = 0;
                }

                Tracing.TraceInformation("Licensing initialized. Total users: {0}", totalLicensedUsers);
            }
            catch (ActivationException exception)
            {
                Tracing.TraceError("Unable to initialize licensing. Details:\r\n" + exception);
            }
            catch (Exception exception)
            {
                Tracing.TraceError(exception.ToString());
            }

            // The handler is subscribed outside the try, so messages are still processed even when
            // licensing initialisation threw.
            OnCategorizedMessage += CustomSenderAgent_OnCategorizedMessage;
            Tracing.TraceInformation("Transport Agent subscribed to OnCategorizedMessage event.");
        }

        /// <summary>
        /// Returns the wanted sender address, or null. The custom header takes priority, and the
        /// subject is parsed only when that header is absent. When the subject is used, the message
        /// subject is replaced by ParsedSubject as a side effect, so a second call would see the
        /// already rewritten subject.
        /// </summary>
        private static string FindCustomSenderAddress(MailItem mailItem)
        {
            Tracing.TraceInformation("Finding custom sender address for message with ID [{0}].",
                                     mailItem.Message.MessageId ?? "null");

            string customSenderAddress = null;

            // Without a root part or header collection no source is examined and null is returned,
            // which the handler treats as nothing to do.
            if ((mailItem.Message.RootPart != null) && (mailItem.Message.RootPart.Headers != null))
            {
                Tracing.TraceInformation("Found a valid header collection for message with ID [{0}].",
                                         mailItem.Message.MessageId ?? "null");

                Header forceFromAddressHeader = mailItem.Message.RootPart.Headers.FindFirst(ExchangeProperties.ForceFromAddressPropertyName);

                if (forceFromAddressHeader != null)
                {
                    customSenderAddress = forceFromAddressHeader.Value;
                    Tracing.TraceInformation("Found custom header present for message with ID [{0}] with value [{1}].",
                                             mailItem.Message.MessageId ?? "null", customSenderAddress);
                }
                else if (mailItem.Message.Subject != null)
                {
                    SubjectAddressResolver resolver = new SubjectAddressResolver(mailItem.Message.Subject);

                    // Only a non-empty ParsedSubject counts as a hit. Otherwise both the subject
                    // and the result stay as they were.
                    if (!String.IsNullOrEmpty(resolver.ParsedSubject))
                    {
                        customSenderAddress = resolver.FromAddress;
                        mailItem.Message.Subject = resolver.ParsedSubject;
                        Tracing.TraceInformation(
                            "Found [FROM:] segment present in subject for message with ID [{0}] with value [{1}].",
                            mailItem.Message.MessageId ?? "null", customSenderAddress);
                    }
                }
            }

            Tracing.TraceInformation("Found custom sender address for message with ID [{0}] to be [{1}].",
                                     mailItem.Message.MessageId ?? "null", customSenderAddress ?? "null");

            return customSenderAddress;
        }

        private bool IsDesiredSenderAllowed(MailItem mailItem, string desiredFromAddress)
        {
            Tracing.TraceInformation("Performing security check for address [{0}] on message with ID [{1}].", 
                                     desiredFromAddress, mailItem.Message.MessageId ?? "null");

            ReadOnlyCollection<string> ownerAddresses = ExchangeAddressResolver.GetSmtpAddresses(desiredFromAddress);
            string originalFromAddress = mailItem.FromAddress.ToString().ToLower();

            bool result = ownerAddresses.Contains(desiredFromAddress.ToLower())
                          && ownerAddresses.Contains(originalFromAddress);

            Tracing.TraceInformation("Result of security check for address [{0}] on message with ID [{1}] is [{2}].", 
                                     desiredFromAddress, mailItem.Message.MessageId ?? "null", result);

            return result;
        }

        /// <summary>
        /// Passes an owner already present in LicensedUserCollection, keyed by the default address
        /// the resolver returns for the wanted address. Otherwise the owner is added as an
        /// automatic user and saved, provided the collection holds fewer users than
        /// totalLicensedUsers and the owner is not in ExcludedUserCollection. Seats therefore fill
        /// on first use: with a limit of 10 and 9 registered, the next new owner takes the last
        /// seat and the one after that is refused.
        /// </summary>
        private bool IsUserLicensed(string desiredFromAddress)
        {
            string defaultEmailAddress = ExchangeAddressResolver.GetDefaultEmailAddress(desiredFromAddress);

            if (defaultEmailAddress != null)
            {
                bool isLicensed = LicensedUserCollection.Current.Contains(defaultEmailAddress);

                if (!isLicensed)
                {
                    Tracing.TraceInformation("User not registered. Total users {0}; total user licenses: {1}", LicensedUserCollection.Current.Count, totalLicensedUsers);
                    if ((LicensedUserCollection.Current.Count < totalLicensedUsers)
                        && !ExcludedUserCollection.Current.Contains(defaultEmailAddress))
                    {
                        User newUser = new User();
                        newUser.EmailAddress = defaultEmailAddress;
                        newUser.IsAutoUser = true;

                        LicensedUserCollection.Current.Add(newUser);
                        LicensedUserCollection.Current.SaveChanges();

                        Tracing.TraceInformation("New licensed user registered: {0}.", newUser.EmailAddress);
                        isLicensed = true;
                    }
                }

                return isLicensed;
            }
            else
            {
                // With no default address there is no key to look up or register, so the check
                // returns false.
                Tracing.TraceInformation("Failing licence check for user [{0}] because the default address returned was null.", desiredFromAddress);
                return false;
            }
        }

        /// <summary>
        /// Sets the envelope sender and, when a From header exists, its SMTP address; a message
        /// without a From header gets only the envelope change. For meeting requests and
        /// cancellations it then rewrites the calendar organizer in the raw MIME. Any failure there
        /// is logged and rethrown to the handler.
        /// </summary>
        private static void ApplyCustomSenderAddress(MailItem mailItem, string desiredFromAddress)
        {
            if (mailItem.Message.From == null)
            {
                Tracing.TraceInformation("Changing 'From' address on message with ID [{0}] from [{1}] to [{2}].",
                                         mailItem.Message.MessageId ?? "null", "null", desiredFromAddress);
            }
            else
            {
                Tracing.TraceInformation("Changing 'From' address on message with ID [{0}] from [{1}] to [{2}].",
                                         mailItem.Message.MessageId ?? "null", mailItem.Message.From.SmtpAddress,
                                         desiredFromAddress);
            }

            // The old envelope sender is captured before it is overwritten, because the ORGANIZER
            // is replaced below only when it equals this old address.
            string originalFromAddress = mailItem.FromAddress.ToString();
            mailItem.FromAddress = new RoutingAddress(desiredFromAddress);

            if (mailItem.Message.From != null)
            {
                mailItem.Message.From.SmtpAddress = desiredFromAddress;
            }

            if (mailItem.Message.From == null)
            {
                Tracing.TraceInformation("Changed 'From' address on message with ID [{0}] from [{1}] to [{2}].",
                                         mailItem.Message.MessageId ?? "null", "null", desiredFromAddress);
            }
            else
            {
                Tracing.TraceInformation("Changed 'From' address on message with ID [{0}] from [{1}] to [{2}].",
                                         mailItem.Message.MessageId ?? "null", mailItem.Message.From.SmtpAddress,
                                         desiredFromAddress);
            }

            if (mailItem.Message.MapiMessageClass == MeetingRequestMessageClass
                || mailItem.Message.MapiMessageClass == MeetingCanceledMessageClass)
            {
                try
                {
                    Tracing.TraceInformation("Processing meeting on message with ID [{0}], message class [{1}].",
                                             mailItem.Message.MessageId ?? "null", mailItem.Message.MapiMessageClass);

                    string mimeContent;

                    // The whole message is read into one string so the regexes can run over the
                    // full MIME text.
                    using (StreamReader reader = new StreamReader(mailItem.GetMimeReadStream()))
                    {
                        mimeContent = reader.ReadToEnd();
                        reader.Close();
                    }

                    Tracing.TraceInformation("Read MIME content on meeting message with ID [{0}].",
                                             mailItem.Message.MessageId ?? "null");

                    Match icalMatch = Regex.Match(mimeContent, VCalendarMimeRegex, RegexOptions.Singleline);
                    Group icalDataGroup = icalMatch.Groups[1];

                    if (icalDataGroup.Success)
                    {
                        Tracing.TraceInformation(
                            "Located MIME data of type text/calendar on meeting message with ID [{0}].",
                            mailItem.Message.MessageId ?? "null");

                        string base64data = icalDataGroup.Value;
                        // The part is decoded from base64 and read with Encoding.Default, the
                        // system ANSI code page. It is re-encoded with the same encoding below, so
                        // unchanged characters round-trip.
                        byte[] base64bytes = Convert.FromBase64String(base64data);
                        string icalData = Encoding.Default.GetString(base64bytes);

                        Match organizerMatch = Regex.Match(icalData, VCalendarOrganizerRegex, RegexOptions.Singleline);
                        Group organizerGroup = organizerMatch.Groups[1];

                        if (organizerGroup.Success)
                        {
                            Tracing.TraceInformation(
                                "Located ORGANIZER inside VCALENDAR data on meeting message with ID [{0}].",
                                mailItem.Message.MessageId ?? "null");

                            // The comparison ignores case. When the organizer differs from the old
                            // sender, nothing is written back and the MIME stays as read.
                            if (organizerGroup.Value.Equals(originalFromAddress, StringComparison.InvariantCultureIgnoreCase))
                            {
                                icalData = icalData.Remove(organizerGroup.Index, organizerGroup.Length).Insert(
                                    organizerGroup.Index, desiredFromAddress);
                                base64bytes = Encoding.Default.GetBytes(icalData);
                                base64data = Convert.ToBase64String(base64bytes);

                                // icalDataGroup.Index is still valid because mimeContent has not
                                // been changed before this point. Convert.ToBase64String emits one
                                // unbroken line, even if the original body was wrapped.
                                mimeContent = mimeContent.Remove(icalDataGroup.Index, icalDataGroup.Length).Insert(
                                    icalDataGroup.Index, base64data);

                                Tracing.TraceInformation(
                                    "VCALENDAR processing successful, updating message data on meeting message with ID [{0}].",
                                    mailItem.Message.MessageId ?? "null");

                                // Writing through GetMimeWriteStream replaces the message content
                                // with the edited MIME string.
                                using (StreamWriter writer = new StreamWriter(mailItem.GetMimeWriteStream()))
                                {
                                    writer.Write(mimeContent);
                                    writer.Close();
                                }

                                Tracing.TraceInformation(
                                    "Successfully updated message data on meeting message with ID [{0}].",
                                    mailItem.Message.MessageId ?? "null");
                            }
                        }
                        else
                        {
                            Tracing.TraceInformation(
                                "Could not locate ORGANIZER inside VCALENDAR data on meeting message with ID [{0}].",
                                mailItem.Message.MessageId ?? "null");
                        }
                    }
                    else
                    {
                        Tracing.TraceInformation(
                            "Could not locate MIME data of type text/calendar on meeting message with ID [{0}].",
                            mailItem.Message.MessageId ?? "null");
                    }

                    Tracing.TraceInformation("Completed processing meeting on message with ID [{0}].",
                                             mailItem.Message.MessageId ?? "null");
                }
                catch (Exception exception)
                {
                    Tracing.TraceError("Meeting item processing failed on message with ID [{0}], threw exception:\r\n{1}.", mailItem.Message.MessageId ?? "null", exception);
                    // Rethrowing hands the error to the handler's catch, which logs it again. The
                    // envelope and header From changes made earlier stay in place.
                    throw;
                }
            }
        }

        /// <summary>
        /// Skips null items and system messages. Any exception from finding, checking, licensing or
        /// rewriting is caught and logged here, so the handler does not throw into the transport
        /// pipeline. The finally block traces completion for every processed message.
        /// </summary>
        private void CustomSenderAgent_OnCategorizedMessage(CategorizedMessageEventSource source, QueuedMessageEventArgs e)
        {
            Tracing.TraceInformation("OnCategorizedMessage event fired.");

            if ((e.MailItem != null) && (e.MailItem.Message != null) && (!e.MailItem.Message.IsSystemMessage))
            {
                Tracing.TraceInformation("Processing message with ID [{0}].", e.MailItem.Message.MessageId ?? "null");

                try
                {
                    string desiredFromAddress = FindCustomSenderAddress(e.MailItem);

                    // The ownership check runs before the licence check, so a refused address
                    // never takes a licence seat.
                    if (desiredFromAddress != null && IsDesiredSenderAllowed(e.MailItem, desiredFromAddress))
                    {
                        if (IsUserLicensed(desiredFromAddress))
                        {
                            ApplyCustomSenderAddress(e.MailItem, desiredFromAddress);
                        }
                        else
                        {
                            Tracing.TraceError("Skipping processing message sent by {0} due to insufficient user licenses.", desiredFromAddress);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Tracing.TraceError(exception.ToString());
                }
                finally
                {
                    Tracing.TraceInformation("Finished processing message with ID {0}.", e.MailItem.Message.MessageId ?? "null");
                }
            }
        }
    }
}
