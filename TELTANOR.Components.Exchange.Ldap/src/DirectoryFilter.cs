/*
 * Builds LDAP search filter text from attribute names and values. Each static factory wraps one
 * comparison in parentheses, passes the value through LdapEscape unless told not to, and returns a
 * filter holding that fixed text. And and Or hand their operands to DirectoryFilterCollection; Not
 * embeds its operand's current text. ToString gives the string that directory searches set as
 * their filter. The predefined static filters combine these factories to leave out hidden and
 * system-style mailboxes.
 */
using System.Text;

namespace TELTANOR.Components.Exchange.Ldap
{
    /// <summary>
    /// Immutable LDAP filter expression; subclasses build their text in ToString instead of storing
    /// it.
    /// </summary>
    public class DirectoryFilter
    {
        private const string WildcardString = "*";

        /// <summary>
        /// Stays null when the protected constructor is used, so a subclass that does not override
        /// ToString renders as null.
        /// </summary>
        private readonly string ldapExpression;

        /// <summary>
        /// Private, so only the factories below can create a filter that holds its own text.
        /// </summary>
        private DirectoryFilter(string ldapExpression)
        {
            this.ldapExpression = ldapExpression;
        }

        protected DirectoryFilter()
        {
        }

        /// <summary>
        /// With no arguments, params passes an empty array to the collection rather than null.
        /// </summary>
        public static DirectoryFilterCollection And(params DirectoryFilter[] filters)
        {
            return new DirectoryFilterCollection(DirectoryLogicalOperator.And, filters);
        }

        public static DirectoryFilterCollection Or(params DirectoryFilter[] filters)
        {
            return new DirectoryFilterCollection(DirectoryLogicalOperator.Or, filters);
        }

        public static DirectoryFilter Not(DirectoryFilter predicate)
        {
            // The operand is inserted through ToString, so a collection is rendered at the moment
            // this is called.
            return new DirectoryFilter(string.Format("(!{0})", predicate));
        }

        /// <summary>
        /// Pass escape false only for values that must keep their wildcards or are already escaped.
        /// </summary>
        public static DirectoryFilter Equal(string directoryAttribute, string value, bool escape = true)
        {
            // Example: Equal("cn", "a*b") gives "(cn=a\2ab)", a literal match, while escape false
            // gives "(cn=a*b)", a wildcard match. The attribute name is never escaped.
            string escapedValue = escape ? LdapEscape(value) : value;
            return new DirectoryFilter("(" + directoryAttribute + "=" + escapedValue + ")");
        }

        public static DirectoryFilter Equal(KnownDirectoryAttribute knownDirectoryAttribute, string value, bool escape = true)
        {
            // Converts the enum to its attribute tag and delegates, so the escaping rules are
            // those of the string overload; the other enum overloads below follow the same
            // pattern.
            return Equal(knownDirectoryAttribute.GetDirectoryAttributeTag(), value, escape);
        }

        public static DirectoryFilter Contains(string directoryAttribute, string value)
        {
            // An empty or null value turns the test into presence, "(attr=*)", matching every
            // object that has the attribute.
            string filterValue = !string.IsNullOrEmpty(value) ? WildcardString + LdapEscape(value) + WildcardString : WildcardString;
            return new DirectoryFilter("(" + directoryAttribute + "=" + filterValue + ")");
        }

        public static DirectoryFilter Contains(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return Contains(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter StartsWith(string directoryAttribute, string value)
        {
            // Example: "Migration." becomes "Migration.*", a prefix match. As in Contains, an
            // empty or null value turns the test into a presence check.
            string filterValue = !string.IsNullOrEmpty(value) ? LdapEscape(value) + WildcardString : WildcardString;
            return new DirectoryFilter("(" + directoryAttribute + "=" + filterValue + ")");
        }

        public static DirectoryFilter StartsWith(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return StartsWith(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter EndsWith(string directoryAttribute, string value)
        {
            // Mirrors StartsWith with the wildcard placed first, so "abc" becomes "*abc".
            string filterValue = !string.IsNullOrEmpty(value) ? WildcardString + LdapEscape(value) : WildcardString;
            return new DirectoryFilter("(" + directoryAttribute + "=" + filterValue + ")");
        }

        public static DirectoryFilter EndsWith(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return EndsWith(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter GreaterThanOrEqual(string directoryAttribute, string value)
        {
            // Unlike the wildcard helpers, a null value throws here because LdapEscape enumerates
            // it.
            string filterValue = LdapEscape(value);
            return new DirectoryFilter("(" + directoryAttribute + ">=" + filterValue + ")");
        }

        public static DirectoryFilter GreaterThanOrEqual(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return GreaterThanOrEqual(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter LessThanOrEqual(string directoryAttribute, string value)
        {
            // As with GreaterThanOrEqual, a null value throws. An empty value gives "(attr<=)",
            // because LdapEscape returns an empty string for it.
            string filterValue = LdapEscape(value);
            return new DirectoryFilter("(" + directoryAttribute + "<=" + filterValue + ")");
        }

        public static DirectoryFilter LessThanOrEqual(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return LessThanOrEqual(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter Like(string directoryAttribute, string value)
        {
            // "~=" is the LDAP approximate-match operator, so which values match is up to the
            // server. No wildcard is added.
            string filterValue = LdapEscape(value);
            return new DirectoryFilter("(" + directoryAttribute + "~=" + filterValue + ")");
        }

        public static DirectoryFilter Like(KnownDirectoryAttribute knownDirectoryAttribute, string value)
        {
            return Like(knownDirectoryAttribute.GetDirectoryAttributeTag(), value);
        }

        public static DirectoryFilter HasAttribute(string directoryAttribute)
        {
            // Produces the same text that Contains, StartsWith and EndsWith give for an empty
            // value.
            return new DirectoryFilter("(" + directoryAttribute + "=" + WildcardString + ")");
        }

        public static DirectoryFilter HasAttribute(KnownDirectoryAttribute knownDirectoryAttribute)
        {
            return HasAttribute(knownDirectoryAttribute.GetDirectoryAttributeTag());
        }

        /// <summary>
        /// Escapes the characters special in LDAP filter values as backslash plus two hex digits,
        /// e.g. "a*(b" becomes "a\2a\28b"; the backslash itself is escaped so input cannot fake an
        /// escape.
        /// </summary>
        public static string LdapEscape(string query)
        {
            var sb = new StringBuilder();
            // Makes one pass over the characters and never re-reads what it has appended, so the
            // backslashes it writes are not escaped again. A null query throws when the loop
            // starts.
            foreach (char ch in query)
            {
                if (ch == '*')
                {
                    sb.Append(@"\2a");
                }
                else if (ch == '(')
                {
                    sb.Append(@"\28");
                }
                else if (ch == ')')
                {
                    sb.Append(@"\29");
                }
                else if (ch == '\\')
                {
                    sb.Append(@"\5c");
                }
                else if (ch == 0)
                {
                    // Matches the NUL character, which would otherwise end the value early in
                    // C-based LDAP libraries.
                    sb.Append(@"\00");
                }
                else
                {
                    // Every other character, including non-ASCII, is copied unchanged.
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return ldapExpression;
        }

        #region Predefined Filters

        /// <summary>
        /// Built once when the type initializes and shared by every caller. Sharing works because a
        /// filter's text never changes after construction. This one renders as "(!(tag=TRUE))",
        /// where tag is the attribute's tag.
        /// </summary>
        public static DirectoryFilter NotHiddenFromAddressLists { get; } = Not(Equal(KnownDirectoryAttribute.HideFromAddressLists, "TRUE"));
        /// <summary>
        /// Unescaped so the asterisk stays a wildcard and the braces match literally.
        /// </summary>
        public static DirectoryFilter NotSystemMailbox { get; } = Not(Equal(KnownDirectoryAttribute.CommonName, "SystemMailbox{*}", false));
        /// <summary>
        /// Each of these renders as a negated prefix match on the common name, excluding objects
        /// whose name begins with the given text. The dot in "Migration." and "FederatedEmail." is
        /// matched literally, since LdapEscape leaves it unchanged.
        /// </summary>
        public static DirectoryFilter NotDiscoverySearchMailbox { get; } = Not(StartsWith(KnownDirectoryAttribute.CommonName, "DiscoverySearchMailbox"));
        public static DirectoryFilter NotHealthMailbox { get; } = Not(StartsWith(KnownDirectoryAttribute.CommonName, "HealthMailbox"));
        public static DirectoryFilter NotMigrationMailbox { get; } = Not(StartsWith(KnownDirectoryAttribute.CommonName, "Migration."));
        public static DirectoryFilter NotFederationMailbox { get; } = Not(StartsWith(KnownDirectoryAttribute.CommonName, "FederatedEmail."));

        #endregion
    }
}
