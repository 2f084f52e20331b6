/*
 * A directory recipient whose values Load fills from a DirectoryEntryWrapper. The
 * DirectoryAttributeTag on each property tells the query provider which attribute a LINQ predicate
 * on that property searches.
 */
using System.Collections.ObjectModel;

namespace TELTANOR.Components.Exchange.Ldap {
    public class ExchangeRecipient : DirectoryObject {
        [DirectoryAttributeTag(KnownDirectoryAttribute.LegacyUserName)]
        public string LegacyAccountName { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.Mail)]
        public string EmailAddress { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.TelephoneNumber)]
        public string Phone { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.Mobile)]
        public string Mobile { get; private set; }

        [DirectoryAttributeTag(KnownDirectoryAttribute.FacsimileTelephoneNumber)]
        public string Fax { get; private set; }

        /// <summary>
        /// Carries no DirectoryAttributeTag, so it can be read but not used in a query predicate.
        /// </summary>
        public bool IsPublicFolder { get; private set; }

        /// <summary>
        /// All three address collections are tagged with proxyAddresses. A predicate on any of them
        /// searches the whole proxyAddresses attribute, not just the entries with its prefix.
        /// </summary>
        [DirectoryAttributeTag(KnownDirectoryAttribute.ProxyAddresses)]
        public Collection<string> SmtpAddresses { get; } = new Collection<string>();

        [DirectoryAttributeTag(KnownDirectoryAttribute.ProxyAddresses)]
        public Collection<string> SipAddresses { get; } = new Collection<string>();

        [DirectoryAttributeTag(KnownDirectoryAttribute.ProxyAddresses)]
        public Collection<string> UnifiedMessagingAddresses { get; } = new Collection<string>();

        /// <summary>
        /// Runs the base load first, then copies the single values and splits the proxy addresses
        /// by prefix.
        /// </summary>
        protected internal override void Load(DirectoryEntryWrapper directoryEntryWrapper) {
            base.Load(directoryEntryWrapper);

            LegacyAccountName = directoryEntryWrapper.SamAccountName;
            EmailAddress = directoryEntryWrapper.EmailAddress;
            Phone = directoryEntryWrapper.Phone;
            Mobile = directoryEntryWrapper.Mobile;
            Fax = directoryEntryWrapper.Fax;
            IsPublicFolder = directoryEntryWrapper.IsPublicFolder;

            // Prefixes are matched ignoring case and removed, so both SMTP:a@b and smtp:a@b add
            // a@b to SmtpAddresses. Empty entries and other prefixes are skipped. The collections
            // are only appended to, so a second Load adds the entries again.
            foreach (string proxyAddress in directoryEntryWrapper.ProxyAddresses) {
                if (!string.IsNullOrEmpty(proxyAddress)) {
                    if (proxyAddress.StartsWith("SMTP:", System.StringComparison.InvariantCultureIgnoreCase)) {
                        string smtpAddress = proxyAddress.Substring("SMTP:".Length);
                        SmtpAddresses.Add(smtpAddress);
                    } else if (proxyAddress.StartsWith("SIP:", System.StringComparison.InvariantCultureIgnoreCase)) {
                        string sipAddress = proxyAddress.Substring("SIP:".Length);
                        SipAddresses.Add(sipAddress);
                    } else if (proxyAddress.StartsWith("EUM:", System.StringComparison.InvariantCultureIgnoreCase)) {
                        string unifiedMessagingAddress = proxyAddress.Substring("EUM:".Length);
                        UnifiedMessagingAddresses.Add(unifiedMessagingAddress);
                    }
                }
            }
        }
    }
}
