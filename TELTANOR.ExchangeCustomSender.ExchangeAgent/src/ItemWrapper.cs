/*
 * Works out which of a mailbox owner's addresses a retrieved item was delivered to. It reads the
 * raw header text from an extended property and collects addresses from the To, Cc and Bcc fields
 * and from the "for <...>" clause of every Received line. It then intersects these with the
 * owner's SMTP addresses from ExchangeAddressResolver. The header text and a non-null result are
 * cached per instance. The item must have been loaded with InternetHeadersExtendedProperty in its
 * property set; otherwise no header text is found and the result is null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    public class ItemWrapper
    {
        private const string ReceivedFieldRegex = "(?im:^Received:[^:]+?for\\s+<(.+?@.+?)>)";

        private const string FieldRegex = "(?ism:^{0}:\\s(.+?)\\r?\\n(?:(?:[\\w-]+?\\:)|(?:\\r?\\n)))";

		/// <summary>
		/// Quoted display names are removed first, so an @ or comma inside quotes is not read as
		/// part of an address.
		/// </summary>
		private const string QuotesRegex = "\".+?\"";
		/// <summary>
		/// An address here is a run of characters on each side of a single @, containing no
		/// whitespace, angle brackets, semicolons, commas, quotes, apostrophes, backslashes or
		/// parentheses.
		/// </summary>
		private const string EmailAddressRegex = "(?ims:[^\\s\\<\\;\\,\\\"\\@\\'\\\\\\(]+@[^\\s\\>\\;\\,\\\"\\@\\'\\\\\\)]+)";

        private readonly string mailbox;
        private readonly Item item;

        private string fullInternetHeaders;
        private string receivedEmailAddress;

        private static readonly ExtendedPropertyDefinition internetHeadersExtendedProperty =
            new ExtendedPropertyDefinition(0x007D, MapiPropertyType.String);

        public ItemWrapper(string mailbox, Item item)
        {
            this.mailbox = mailbox;
            this.item = item;
        }

        public static ExtendedPropertyDefinition InternetHeadersExtendedProperty
        {
            get { return internetHeadersExtendedProperty; }
        }

        private string FullInternetHeaders
        {
            get
            {
                // When the property is missing the field stays null, so the lookup is repeated on
                // every access rather than cached as absent.
                if (fullInternetHeaders == null)
                {
                    ExtendedProperty transportHeaders = item.ExtendedProperties.FirstOrDefault(e => e.PropertyDefinition == internetHeadersExtendedProperty);

                    if (transportHeaders != null)
                    {
                        fullInternetHeaders = (string) transportHeaders.Value;
                    }
                }

                return fullInternetHeaders;
            }
        }

        public string ReceivedEmailAddress
        {
            get
            {
                if (receivedEmailAddress == null)
                {
                    System.Collections.Generic.HashSet<string> uniqueEmailAddresses = new System.Collections.Generic.HashSet<string>();

                    if (FullInternetHeaders == null)
                    {
                        // Returning here leaves receivedEmailAddress null, so a later read tries
                        // again.
                        return null;
                    }

                    // Pull all the To, Cc and Bcc addresses for the message
                    Match toFieldMatch = Regex.Match(FullInternetHeaders, String.Format(FieldRegex, "To"));

                    if (toFieldMatch.Success)
                    {
                        // The whole match text is searched, including the field name and the
                        // following header name, but those contain no @ and so yield no addresses.
                        foreach (Match toEmailAddress in Regex.Matches(Regex.Replace(toFieldMatch.Value, QuotesRegex, String.Empty), EmailAddressRegex))
                        {
                            if (!uniqueEmailAddresses.Contains(toEmailAddress.Value))
                            {
                                uniqueEmailAddresses.Add(toEmailAddress.Value);
                            }
                        }
                    }

                    Match ccFieldMatch = Regex.Match(FullInternetHeaders, String.Format(FieldRegex, "Cc"));

                    if (ccFieldMatch.Success)
                    {
                        foreach (Match ccEmailAddress in Regex.Matches(Regex.Replace(ccFieldMatch.Value, QuotesRegex, String.Empty), EmailAddressRegex))
                        {
                            if (!uniqueEmailAddresses.Contains(ccEmailAddress.Value))
                            {
                                uniqueEmailAddresses.Add(ccEmailAddress.Value);
                            }
                        }
                    }

                    Match bccFieldMatch = Regex.Match(FullInternetHeaders, String.Format(FieldRegex, "Bcc"));

                    if (bccFieldMatch.Success)
                    {
                        foreach (Match bccEmailAddress in Regex.Matches(Regex.Replace(bccFieldMatch.Value, QuotesRegex, String.Empty), EmailAddressRegex))
                        {
                            if (!uniqueEmailAddresses.Contains(bccEmailAddress.Value))
                            {
                                uniqueEmailAddresses.Add(bccEmailAddress.Value);
                            }
                        }
                    }

                    // Look for the Received header indicating the email address to which the message has been delivered
                    MatchCollection receivedFieldMatches = Regex.Matches(FullInternetHeaders, ReceivedFieldRegex);

                    // Each Received capture is added as is, without the quote stripping used for
                    // To, Cc and Bcc.
                    if (receivedFieldMatches.Count > 0)
                    {
                        foreach (Match receivedFieldMatch in receivedFieldMatches)
                        {
                            string receivedFieldEmailAddress = receivedFieldMatch.Groups[1].Value;

                            if (!uniqueEmailAddresses.Contains(receivedFieldEmailAddress))
                            {
                                uniqueEmailAddresses.Add(receivedFieldEmailAddress);
                            }
                        }
                    }

                    // Get the full list of email addresses for the mailbox owner
                    var mailboxAddresses = ExchangeAddressResolver.GetSmtpAddresses(mailbox);

                    // Look for a match by attempting to locate an owner address within the set of recipient addresses
                    System.Collections.Generic.IEnumerable<string> matchingAddresses = from ownerAddress in mailboxAddresses
                            from recipientAddress in uniqueEmailAddresses
                                where recipientAddress.Equals(ownerAddress, StringComparison.InvariantCultureIgnoreCase)
                                select ownerAddress;

                    receivedEmailAddress = matchingAddresses.LastOrDefault();
                }

                return receivedEmailAddress;
            }
        }
    }
}
