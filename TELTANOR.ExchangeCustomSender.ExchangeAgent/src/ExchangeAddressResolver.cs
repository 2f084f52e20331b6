/*
 * Finds Exchange recipients in the directory of the domain this host belongs to, keyed by one of
 * their SMTP addresses. Both lookups share the lazily computed DnsDomainName, escape the address
 * into an LDAP filter on proxyAddresses, take the first match and read its proxyAddresses and mail
 * attributes. GetSmtpAddresses returns the recipient's whole lowercased address set, which
 * CustomSenderAgent uses to check that two addresses share one owner. GetDefaultEmailAddress
 * returns a single address that serves as the licence key. Directory COM errors leave both methods
 * as InvalidOperationException, and no call order is needed because the domain name is resolved on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    /// <summary>
    /// Directory lookups against the domain this server belongs to.
    /// </summary>
    public static class ExchangeAddressResolver
    {
        /// <summary>
        /// Lock object guarding the one-time computation of dnsDomainName, shared by every caller
        /// in the process.
        /// </summary>
        [NonSerialized]
        private static readonly object syncRoot = new Object();

        /// <summary>
        /// Volatile, so a thread that sees a non-null value on the unlocked first check also sees
        /// the finished string. Null means the name is not yet computed.
        /// </summary>
        private static volatile string dnsDomainName;
        /// <summary>
        /// Derived once from the local host's fully qualified name by dropping the first label.
        /// Example: "mx1.corp.example.com" gives "corp.example.com". With no dot in the name,
        /// IndexOf returns -1 and the whole name is used.
        /// </summary>
        public static string DnsDomainName
        {
            get
            {
                // The unlocked check keeps later calls off the lock once the name is known.
                if (dnsDomainName == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again under the lock, so when two threads both saw null, only
                        // the first resolves the host name and the second reuses its result.
                        if (dnsDomainName == null)
                        {
                            // Any exception from the name lookup propagates out of the getter and
                            // leaves the field null, so the next access tries again.
                            string fqdn = Dns.GetHostEntry("localhost").HostName;
                            int splitPoint = fqdn.IndexOf(".");

                            // The length argument is the rest of the string, so this equals
                            // Substring(splitPoint + 1).
                            dnsDomainName = fqdn.Substring(splitPoint + 1, fqdn.Length - (splitPoint + 1));
                        }
                    }
                }

                return dnsDomainName;
            }
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values, so an address cannot
        /// change the structure of the filter. Example: "a*b" becomes "a\2ab".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // A null address stays null, so String.Format writes an empty value into the filter
            // rather than failing here.
            if (value == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder(value.Length);

            foreach (char character in value)
            {
                // Each replacement is a backslash plus the character's two-digit hex code, the
                // escaped form LDAP filters use. Every other character, including non-ASCII ones,
                // passes through unchanged.
                switch (character)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns every SMTP proxy address of the recipient that owns smtpAddress, plus its mail
        /// attribute, all lowercased. Returns an empty list when no recipient matches. Throws when
        /// the entry has no proxyAddresses or the directory call fails.
        /// </summary>
        public static ReadOnlyCollection<string> GetSmtpAddresses(string smtpAddress)
        {
            List<string> allEmailAddresses = new List<string>();

            try
            {
                // Each call opens its own directory entry and searcher, and the using blocks
                // dispose both even when a throw leaves early.
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + DnsDomainName))
                {
                    string filter = String.Format(CultureInfo.InvariantCulture,
                                                  "(proxyAddresses=SMTP:{0})", EscapeLdapFilterValue(smtpAddress));

                    using (DirectorySearcher searcher = new DirectorySearcher(entry))
                    {
                        searcher.Filter = filter;
                        // Only the first match is used. The filter matches an exact proxy address,
                        // so at most one recipient is expected.
                        searcher.SizeLimit = 1;
                        searcher.PropertiesToLoad.Add("proxyAddresses");
                        searcher.PropertiesToLoad.Add("mail");

                        // FindOne yields null when nothing matches, which leads to the logged
                        // empty result below.
                        SearchResult result = searcher.FindOne();

                        if (result != null)
                        {
                            using (DirectoryEntry user = result.GetDirectoryEntry())
                            {
                                if (user != null)
                                {
                                    PropertyValueCollection proxyAddresses = user.Properties["proxyAddresses"];

                                    // This exception is not a COMException, so it passes the catch
                                    // below unwrapped and reaches the caller as it is.
                                    if ((proxyAddresses == null) || (proxyAddresses.Value == null))
                                        throw new InvalidOperationException(
                                            String.Format(CultureInfo.InvariantCulture,
                                                          "Unable to retrieve the list of email addresses for the user '{0}'. This user may not be a valid Exchange user.",
                                                          smtpAddress));

                                    // A single-valued attribute comes back as a string rather than
                                    // an array, and in that case no proxy addresses are added
                                    // here.
                                    Object[] addresses = proxyAddresses.Value as Object[];

                                    if (addresses != null)
                                    {
                                        foreach (string address in addresses)
                                        {
                                            // Compared ignoring case, so both the primary and the
                                            // secondary entries are collected.
                                            if (address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
                                            {
                                                string parsedAddress = address.Substring(5, address.Length - 5);
                                                allEmailAddresses.Add(parsedAddress.ToLower());
                                            }
                                        }

                                        // Sorted before the mail attribute is handled, so mail,
                                        // when appended, sits at the end rather than in order.
                                        allEmailAddresses.Sort();
                                    }

                                    if (user.Properties["mail"] != null)
                                    {
                                        string mail = (string) user.Properties["mail"].Value;

                                        if (mail != null)
                                        {
                                            if (!allEmailAddresses.Contains(mail))
                                            {
                                                allEmailAddresses.Add(mail.ToLower());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Tracing.TraceError(
                                        "Unable to find the an Exchange recipient matching SMTP address {0} because the User returned by GetDirectoryEntry was null.",
                                        smtpAddress);
                                }
                            }
                        }
                        else
                        {
                            // A missing recipient is logged, not thrown, so the method returns an
                            // empty list, which makes IsDesiredSenderAllowed return false.
                            Tracing.TraceError(
                                "Unable to find the an Exchange recipient matching SMTP address {0} because the SearchResult returned by DirectorySearcher was null.",
                                smtpAddress);
                        }
                    }
                }
            }
            catch (COMException comException)
            {
                // The COM error is kept as the inner exception. In CustomSenderAgent, this
                // exception and the one above both end in the event handler's catch, which logs
                // them and leaves the sender as it was.
                throw new InvalidOperationException(
                    String.Format(CultureInfo.InvariantCulture,
                                  "Unable to retrieve the list of email addresses for the user '{0}'. An error occurred while communicating with active directory.",
                                  smtpAddress), comException);
            }

            // The list is wrapped read-only, so callers cannot add to or reorder it.
            return new ReadOnlyCollection<string>(allEmailAddresses);
        }

        /// <summary>
        /// Returns the primary address (uppercase "SMTP:" prefix), else the first secondary one,
        /// else the mail attribute. It throws instead of returning null when no recipient matches.
        /// </summary>
        public static string GetDefaultEmailAddress(string smtpAddress)
        {
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + DnsDomainName))
                {
                    string filter = String.Format(CultureInfo.InvariantCulture,
                                                  "(proxyAddresses=SMTP:{0})", EscapeLdapFilterValue(smtpAddress));

                    using (DirectorySearcher searcher = new DirectorySearcher(entry))
                    {
                        searcher.Filter = filter;
                        // As in GetSmtpAddresses, only the first matching recipient is read.
                        searcher.SizeLimit = 1;
                        searcher.PropertiesToLoad.Add("mail");
                        searcher.PropertiesToLoad.Add("proxyAddresses");

                        SearchResult result = searcher.FindOne();

                        if (result != null)
                        {
                            using (DirectoryEntry user = result.GetDirectoryEntry())
                            {
                                if (user != null)
                                {
                                    PropertyValueCollection proxyAddresses = user.Properties["proxyAddresses"];

                                    // Like the final throw, this InvalidOperationException
                                    // bypasses the COMException catch and reaches the caller as it
                                    // is.
                                    if ((proxyAddresses == null) || (proxyAddresses.Value == null))
                                        throw new InvalidOperationException(String.Format(
                                            CultureInfo.InvariantCulture, "Unable to retrieve the list of email addresses for the user '{0}'. This user may not be a valid Exchange user.",
                                            smtpAddress));

                                    Object[] addresses = proxyAddresses.Value as Object[];

                                    // The attribute is single-valued, so that one value is treated
                                    // as the address and its prefix is stripped.
                                    if (addresses == null)
                                    {
                                        string parsedAddress = (string)proxyAddresses.Value;

                                        return parsedAddress.Substring(5, parsedAddress.Length - 5);
                                    }

                                    // StartsWith is case-sensitive here, which is what separates
                                    // the primary "SMTP:" entry from the secondary "smtp:" ones.
                                    foreach (string address in addresses)
                                    {
                                        // Null entries are skipped here, and unlike
                                        // GetSmtpAddresses, the returned address keeps its
                                        // original case.
                                        if (address != null && address.StartsWith("SMTP:"))
                                        {
                                            return address.Substring(5, address.Length - 5);
                                        }
                                    }

                                    // Reached only when no primary entry exists, so the first
                                    // secondary entry in directory order wins.
                                    foreach (string address in addresses)
                                    {
                                        if (address != null && address.StartsWith("smtp:"))
                                        {
                                            return address.Substring(5, address.Length - 5);
                                        }
                                    }

                                    if (user.Properties["mail"] != null)
                                    {
                                        // A null Value passes through the cast, so this is the one
                                        // path by which the method returns null, which
                                        // IsUserLicensed treats as unlicensed.
                                        return (string)user.Properties["mail"].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (COMException comException)
            {
                // COM failures get the same not-a-valid-user message as a missing recipient, with
                // the COM error as the inner exception.
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                                  "Unable to retrieve the list of email addresses for the user '{0}'. This user may not be a valid Exchange user.",
                                                                  smtpAddress), comException);
            }

            // Reached when the search finds no recipient, when GetDirectoryEntry gives null, or
            // when the entry has no SMTP proxy address and no mail property.
            throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                                                              "Unable to retrieve the list of email addresses for the user '{0}'. This user may not be a valid Exchange user.",
                                                              smtpAddress));
        }
    }
}
