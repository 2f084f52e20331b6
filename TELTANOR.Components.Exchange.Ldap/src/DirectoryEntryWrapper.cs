/*
 * Reads the attributes of one DirectoryEntry and returns them as plain strings and arrays for
 * DirectoryObject.Load to copy. Each property looks up its attribute name with
 * GetDirectoryAttributeTag and reads the entry again on every call; only EmailAddress keeps its
 * result. The wrapper disposes the entry it was given, so the entry must not be used after the
 * wrapper is disposed.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;

namespace TELTANOR.Components.Exchange.Ldap
{
    public class DirectoryEntryWrapper : IDirectoryEntry, IDisposable
    {
        /// <summary>
        /// In proxyAddresses the upper-case prefix marks the primary SMTP address and the
        /// lower-case prefix marks secondary ones.
        /// </summary>
        private const string SmtpDefaultPrefix = "SMTP:";
        private const string SmtpPrefix = "smtp:";

        private readonly DirectoryEntry directoryEntry;

        /// <summary>
        /// Cache for EmailAddress. A null result is not cached, so the lookup repeats while no
        /// address exists.
        /// </summary>
        private string defaultEmailAddress;

        #region Constructors

        public DirectoryEntryWrapper(DirectoryEntry directoryEntry)
        {
            this.directoryEntry = directoryEntry;
        }

        #endregion

        #region Properties

        public bool IsPublicFolder
        {
            // True when the object category's DN names the public folder class, e.g.
            // "CN=ms-Exch-Public-Folder,CN=Schema,...". The category attribute is read twice.
            get { return !string.IsNullOrEmpty(ObjectCategory) && ObjectCategory.Contains("CN=ms-Exch-Public-Folder"); }
        }

        public string Path
        {
            get { return directoryEntry.Path; }
        }

        public string CommonName
        {
            get
            {
                string name = KnownDirectoryAttribute.CommonName.GetDirectoryAttributeTag();
                return (string) directoryEntry.Properties[name]?.Value;
            }
        }

        public string SamAccountName
        {
            get
            {
                string name = KnownDirectoryAttribute.LegacyUserName.GetDirectoryAttributeTag();
                return (string) directoryEntry.Properties[name]?.Value;
            }
        }

        public string Sid
        {
            get
            {
                string name = KnownDirectoryAttribute.Sid.GetDirectoryAttributeTag();
                // objectSid is stored as bytes and returned in its string form, e.g.
                // "S-1-5-21-...-1104".
                var value = (byte[]) directoryEntry.Properties[name]?.Value;
                if (value != null)
                {
                    var sid = new SecurityIdentifier(value, 0);
                    return sid.ToString();
                }

                return null;
            }
        }

        public string EmailAddress
        {
            get
            {
                if (defaultEmailAddress == null)
                {
                    // get first address with SMTP prefix
                    var emailAddress = ProxyAddresses.FirstOrDefault(p => p.StartsWith(SmtpDefaultPrefix, StringComparison.InvariantCulture));

                    // get first address with smtp prefix if uppercase not found
                    if (emailAddress == null)
                    {
                        emailAddress = ProxyAddresses.FirstOrDefault(p => p.StartsWith(SmtpPrefix, StringComparison.InvariantCulture));
                    }

                    // fall back to MailAddress property if no proxy address is found
                    if (emailAddress == null)
                    {
                        defaultEmailAddress = MailAddress;
                    }
                    else if (emailAddress.StartsWith(SmtpDefaultPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // strip smtp: prefix if found
                        defaultEmailAddress = emailAddress.Substring(5, emailAddress.Length - 5);
                    }
                    else
                    {
                        defaultEmailAddress = emailAddress;
                    }
                }

                return defaultEmailAddress;
            }
        }

        public string DisplayName
        {
            get
            {
                string name = KnownDirectoryAttribute.DisplayName.GetDirectoryAttributeTag();
                // Non-string values are converted with ToString, and a missing attribute gives
                // null through the null-conditional chain.
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public string MailAddress
        {
            get
            {
                string name = KnownDirectoryAttribute.Mail.GetDirectoryAttributeTag();
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public string Phone
        {
            get
            {
                string name = KnownDirectoryAttribute.TelephoneNumber.GetDirectoryAttributeTag();
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public string Mobile
        {
            get
            {
                string name = KnownDirectoryAttribute.Mobile.GetDirectoryAttributeTag();
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public string Fax
        {
            get
            {
                string name = KnownDirectoryAttribute.FacsimileTelephoneNumber.GetDirectoryAttributeTag();
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public string[] ObjectClass
        {
            get
            {
                string name = KnownDirectoryAttribute.ObjectClass.GetDirectoryAttributeTag();
                // objectClass is multi-valued; when it has no values the property returns null,
                // not an empty array.
                var values = (object[]) directoryEntry.Properties[name]?.Value;
                if (values != null && values.Length > 0)
                {
                    return values.Cast<string>().ToArray();
                }

                return null;
            }
        }

        public string ObjectCategory
        {
            get
            {
                string name = KnownDirectoryAttribute.ObjectCategory.GetDirectoryAttributeTag();
                return directoryEntry.Properties[name]?.Value?.ToString();
            }
        }

        public IEnumerable<string> ProxyAddresses
        {
            get
            {
                // This is an iterator, so nothing is read until it is enumerated, each enumeration
                // reads the entry again, and null items are skipped.
                string name = KnownDirectoryAttribute.ProxyAddresses.GetDirectoryAttributeTag();
                // The value is an array when the attribute holds several entries and a single
                // string when it holds one; both shapes are handled below.
                PropertyValueCollection proxyAddresses = directoryEntry.Properties[name];
                if (proxyAddresses?.Value != null)
                {
                    var values = proxyAddresses.Value as object[];
                    if (values != null)
                    {
                        foreach (string value in values)
                        {
                            if (value != null)
                            {
                                yield return value;
                            }
                        }
                    }
                    else
                    {
                        if (proxyAddresses.Value is string)
                        {
                            yield return (string) proxyAddresses.Value;
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            // Disposing the wrapper disposes the entry it was given; the callers in
            // ActiveDirectory also hold that entry in their own using block.
            directoryEntry.Dispose();
        }

        #endregion
    }
}
