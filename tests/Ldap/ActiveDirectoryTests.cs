/*
 * Runs the directory wrapper against the local LDAP server that LdapStandIn starts, and checks
 * four kinds of lookup: LINQ queries over MailRecipients and Mailboxes, FindObject and FindObjects
 * with filters built by the DirectoryFilter helpers, Exists, and the text form of a filter with
 * escaped values. The expected names and addresses are the entries that server holds, so the tests
 * change together with its data.
 */
using System.Linq;
using TELTANOR.Components.Exchange.Ldap;
using Xunit;

namespace TELTANOR.Tests.Ldap
{
    public class ActiveDirectoryTests
    {
        public ActiveDirectoryTests()
        {
            // Ensure starts the server at most once per process, because the call goes through a
            // Lazy, so every test instance can make this call. It must run before any new
            // ActiveDirectory(), because it sets the host and port that the serverless binding
            // reads.
            LdapStandIn.Ensure();
        }

        [Fact]
        public void MailRecipientQueryFindsByAddressOrProxyAndLeavesHiddenOut()
        {
            var directory = new ActiveDirectory();

            // Assert.Single fails on zero matches and on more than one, so this address has to
            // select exactly one entry.
            var alice = Assert.Single(directory.MailRecipients.Where(e => e.EmailAddress == "alice@example.com").ToList());
            Assert.Equal("Alice Archer", alice.CommonName);
            Assert.Equal(DirectoryObjectClass.User, alice.ObjectClass);
            Assert.Equal("alice", alice.LegacyAccountName);
            Assert.Equal(new[] { "alice@example.com", "a.archer@example.com" }, alice.SmtpAddresses);
            Assert.Equal(new[] { "alice@example.com" }, alice.SipAddresses);
            Assert.Equal("+1 555 0101", alice.Phone);

            // A search on the secondary address still returns the entry whose EmailAddress is the
            // primary one. So an EmailAddress comparison also matches the addresses in the proxy
            // list.
            var byProxy = Assert.Single(directory.MailRecipients.Where(e => e.EmailAddress == "a.archer@example.com").ToList());
            Assert.Equal("alice@example.com", byProxy.EmailAddress);
            // Per the test name, hidden recipients stay out of MailRecipients, and this address
            // yields no entry.
            Assert.Empty(directory.MailRecipients.Where(e => e.EmailAddress == "bob@example.com").ToList());

            var list = Assert.Single(directory.MailRecipients.Where(e => e.EmailAddress.StartsWith("all-")).ToList());
            Assert.Equal(DirectoryObjectClass.DynamicDistributionList, list.ObjectClass);
            // OrderBy keeps the comparison independent of the order in which the directory returns
            // entries. Of the four recipients, only Alice is a mailbox.
            Assert.Equal(new[] { "Alice Archer", "All Staff", "Carol Clark", "Sales" }, directory.MailRecipients.ToList().Select(r => r.CommonName).OrderBy(n => n));
            Assert.Equal(new[] { "Alice Archer" }, directory.Mailboxes.ToList().Select(r => r.CommonName));
        }

        [Fact]
        public void AnyAndFindObjectLookUpOneRecipient()
        {
            var directory = new ActiveDirectory();

            Assert.True(directory.MailRecipients.Any(e => e.EmailAddress == "carol@partner.example.net"));
            Assert.False(directory.MailRecipients.Any(e => e.EmailAddress == "bob@example.com"));
            Assert.Equal("Carol Clark", directory.MailRecipients.First(e => e.EmailAddress.Contains("partner")).CommonName);
            Assert.Equal(4, directory.MailRecipients.Count(e => e.EmailAddress.Contains("example")));

            // An ambiguous-name search for alice finds Alice's entry. A name that matches nothing
            // makes FindObject return null instead of throwing.
            var byName = directory.FindObject<ExchangeRecipient>(DirectoryFilter.Equal(KnownDirectoryAttribute.AmbiguousName, "alice"));
            Assert.Equal("alice@example.com", byName.EmailAddress);
            Assert.Null(directory.FindObject<ExchangeRecipient>(DirectoryFilter.Equal(KnownDirectoryAttribute.AmbiguousName, "nobody")));
        }

        [Fact]
        public void CapturedObjectClassFiltersByItsTag()
        {
            var objectClass = DirectoryObjectClass.DynamicDistributionList;
            // objectClass is a captured local rather than a constant, so the query must read its
            // value when it runs to filter on the object class.
            Assert.Equal(new[] { "All Staff" }, new ActiveDirectory().MailRecipients.Where(e => e.ObjectClass == objectClass).ToList().Select(r => r.CommonName));
        }

        [Fact]
        public void FiltersFromHelpersSearchAndEscapeValues()
        {
            var directory = new ActiveDirectory();
            // The filter asks for mail ending in @example.com or display name Carol Clark, plus a
            // mail nickname, plus not hidden. All four recipients pass it.
            var filter = DirectoryFilter.And(
                DirectoryFilter.Or(DirectoryFilter.EndsWith(KnownDirectoryAttribute.Mail, "@example.com"), DirectoryFilter.Like(KnownDirectoryAttribute.DisplayName, "Carol Clark")),
                DirectoryFilter.HasAttribute(KnownDirectoryAttribute.MailNickName),
                DirectoryFilter.NotHiddenFromAddressLists);

            Assert.Equal(new[] { "Alice Archer", "All Staff", "Carol Clark", "Sales" }, directory.FindObjects<ExchangeRecipient>(filter).Select(r => r.CommonName).OrderBy(n => n));
            Assert.True(directory.Exists(DirectoryFilter.StartsWith(KnownDirectoryAttribute.ProxyAddresses, "smtp:a.arch")));
            // The asterisk in an Equal value is escaped rather than treated as a wildcard, so no
            // entry's mail literally equals *@example.com.
            Assert.False(directory.Exists(DirectoryFilter.Equal(KnownDirectoryAttribute.Mail, "*@example.com")));
            // Equal escapes the characters that are special in LDAP filter syntax as a backslash
            // and two hex digits: * becomes \2a, ( becomes \28, ) becomes \29 and \ becomes \5c.
            Assert.Equal(@"(!(mail=a\2a\28b\29\5c))", DirectoryFilter.Not(DirectoryFilter.Equal(KnownDirectoryAttribute.Mail, @"a*(b)\")).ToString());
            Assert.Equal("(!(cn=SystemMailbox{*}))", DirectoryFilter.NotSystemMailbox.ToString());
            Assert.DoesNotContain("(none)", ActiveDirectory.DnsDomainName);
        }
    }
}
