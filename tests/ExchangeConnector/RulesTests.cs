/*
 * Checks the parts the relay job is built on, one at a time: header parsing in Pop3MailMessage,
 * loading and saving of the settings file, the POP3 and SMTP connection testers, the CSV mailbox
 * importer, a POP3 command given an already-cancelled token, and loading a download history whose
 * date can't be read. Most tests run against the fixture's servers and settings file through
 * Configure. The importer test and the recipient lookups it makes also call LdapStandIn.Ensure
 * first. The history test swaps the cached history out through reflection and puts it back
 * afterwards.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
using TELTANOR.Tests.Ldap;
using Xunit;

namespace TELTANOR.Tests.ExchangeConnector
{
    /// <summary>
    /// The rules the relay job rests on: recipients from headers, the settings file, the connection testers and
    /// the mailbox importer.
    /// </summary>
    [Collection("Machine state")]
    public class RulesTests
    {
        readonly ConnectorServers servers;

        public RulesTests(ConnectorServers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public void Recipients_AreFoundInTheAddressHeaders_AndOptionallyInReceivedAndCustomHeaders()
        {
            servers.Configure(string.Empty);
            // The headers include a quoted display name with a comma, a folded To line, a Cc group
            // with a comment, a folded Received line, the custom header and a folded Subject.
            var message = new Pop3MailMessage
            {
                RawHeaders = "From: \"Doe, Jane\" <jane@outside.example>\r\n"
                    + "To: \"Smith, Al\" <al@example.com>,\r\n bob@example.com\r\n"
                    + "cc: Team: carol@example.com, dave@example.com (Dave);\r\n"
                    + "Received: from mx.outside.example by relay.example.com\r\n\twith ESMTP id 42 for <erin@example.com>; Mon, 1 Jan 2024 10:00:00 +0000\r\n"
                    + "X-Original-To: frank@example.com\r\n"
                    + "Subject: Quarterly\r\n numbers"
            };

            // Only the bare address comes back, even though the quoted name contains a comma.
            Assert.Equal("jane@outside.example", message.From);
            // Unfolding turns the line break plus the leading space into a single space.
            Assert.Equal("Quarterly numbers", message.Subject);
            // With both flags off, only To and Cc give addresses; the group name "Team:" and the
            // comment "(Dave)" do not. Sorting keeps the check independent of the order returned.
            Assert.Equal(new[] { "al@example.com", "bob@example.com", "carol@example.com", "dave@example.com" }, message.GetRecipients(false, false).OrderBy(a => a));
            // With both flags on, the address after "for" in Received and the custom header's
            // address are added too.
            Assert.Equal(new[] { "al@example.com", "bob@example.com", "carol@example.com", "dave@example.com", "erin@example.com", "frank@example.com" }, message.GetRecipients(true, true).OrderBy(a => a));
            // Without a From header the result is an empty string, not null.
            Assert.Equal(string.Empty, new Pop3MailMessage { RawHeaders = "To: al@example.com" }.From);
        }

        [Fact]
        public void Settings_AreLoadedWithTheirDefaults_AndSavedWithTheVersionAndAnEncryptedPassword()
        {
            var user = servers.NewUser();
            servers.Configure(ConnectorServers.Mailbox(user, "alice@example.com", "autoDetectRecipients=\"true\""));

            var mailbox = AppSettings.Current.Download.Mailboxes.Single();
            // The password is read back from the encrypted value that Mailbox wrote.
            Assert.Equal(ConnectorServers.Password, mailbox.Password);
            Assert.True(mailbox.Enabled);
            Assert.True(mailbox.AutoDetectRecipients);
            Assert.Equal(1, mailbox.Priority);
            // With no hours element there is one slot per hour of the week: 7 × 24 = 168.
            Assert.Equal(168, AppSettings.Current.Download.Hours.Count);
            Assert.Equal(servers.SmtpPort, AppSettings.Current.Delivery.ExchangeSmtpPort);

            mailbox.Password = "changed";
            AppSettings.Current.SaveChanges();
            var saved = File.ReadAllText(ConnectorServers.SettingsPath);
            // The file begins with the UTF-16 little-endian byte order mark.
            Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(ConnectorServers.SettingsPath).Take(2));
            Assert.Contains("<configuration version=\"4.2.9.36791\">", saved);
            Assert.Contains($"password=\"{mailbox.EncryptedPassword}\"", saved);
            // The plain text of the new password never appears in the file.
            Assert.DoesNotContain("changed", saved);

            AppSettings.RefreshSettings();
            Assert.Equal("changed", AppSettings.Current.Download.Mailboxes.Single().Password);
            Assert.Equal("alice@example.com", AppSettings.Current.Download.Mailboxes.Single().Recipients.Single().EmailAddress);

            // A file that cannot be read keeps the loaded settings, and the next save writes them back.
            File.WriteAllText(ConnectorServers.SettingsPath, saved.Substring(0, 100));
            AppSettings.RefreshSettings();
            AppSettings.Current.SaveChanges();
            // The save writes back the settings still held in memory, mailbox included.
            Assert.Contains($"name=\"{user}\"", File.ReadAllText(ConnectorServers.SettingsPath));
        }

        [Fact]
        public void Pop3Tester_TellsALoginErrorFromASuccess()
        {
            var user = servers.NewUser();
            // The tester is asynchronous; Result blocks until it has finished.
            Pop3ConnectionTestResult Test(string password) =>
                new Pop3ConnectionTester(user, password, "127.0.0.1", servers.Pop3Port, SslMode.Disabled, false, 10, true).TestConnectionAsync(CancellationToken.None).Result;

            Assert.True(Test(ConnectorServers.Password).Success);
            var refused = Test("wrong");
            Assert.False(refused.Success);
            Assert.True(refused.IsLoginError);
        }

        [Fact]
        public void SmtpTester_TellsARelayRefusalFromAnUnreachableServer()
        {
            SmtpConnectionTestResult Test(int port, string administrator) =>
                new SmtpConnectionTester("127.0.0.1", port, false, false, administrator).TestConnectionAsync().Result;

            Assert.True(Test(servers.SmtpPort, "admin@example.com").Success);
            // The sink relays only to example.com, so an outside administrator address is refused
            // with a 550 reply.
            var refused = Test(servers.SmtpPort, "admin@outside.example");
            Assert.False(refused.Success);
            Assert.True(refused.IsRelayError);
            Assert.Contains("550 5.7.1 Unable to relay", refused.Message);
            // FreePort closes its listener before returning, so nothing answers on this port and
            // the failure is not a relay error.
            var unreachable = Test(ConnectorServers.FreePort(), "admin@example.com");
            Assert.False(unreachable.Success);
            Assert.False(unreachable.IsRelayError);
        }

        [Fact]
        public void Importer_ResolvesRecipientsInTheDirectory_AndReportsRowsItCannotTake()
        {
            LdapStandIn.Ensure();
            var file = Path.Combine(servers.Work, "mailboxes.csv");
            const string header = "Username,Password,Server,Port,Secure,IgnoreSslTrust,DisableAPop,LeaveMessagesOnServer,DaysToLeaveOnServer,AutoDetectRecipients,AppendDeliveryFailureHeader,AppendDeliveryFailureSubject,Timeout,SearchReceivedField,SearchCustomHeaders,Recipients,FallbackRecipients";
            // Ann's row is valid; Ben's has the port "x", the secure value "true" and a recipient
            // not found in the directory.
            File.WriteAllText(file, header + "\r\n"
                + "ann,secret,pop.outside.example,995,Implicit,false,true,true,3,false,false,false,30,false,true,a.archer@example.com,\r\n"
                + "ben,secret,pop.outside.example,x,true,false,false,false,0,false,false,false,30,true,true,nobody@example.com,\r\n");

            var importer = new Pop3MailboxImporter();
            importer.Import(file);

            var ann = importer.Mailboxes.Single();
            Assert.Equal("ann", ann.Name);
            Assert.Equal(SslMode.Implicit, ann.SslMode);
            Assert.Equal(995, ann.ServerPort);
            Assert.True(ann.LeaveMessagesOnServer);
            Assert.Equal(3, ann.DaysToLeaveOnServer);
            Assert.Equal("alice@example.com", ann.Recipients.Single().EmailAddress);
            // The address from the row is resolved to the directory entry's primary address and
            // display name.
            Assert.Equal("Alice Archer", ann.Recipients.Single().Name);
            Assert.Contains("The email address nobody@example.com did not match any Exchange recipients. The mailbox ben will be disabled.", importer.ImportErrors);
            // Ben's row is reported rather than thrown, and his mailbox is not among those
            // imported.
            Assert.Contains(importer.ImportErrors, e => e.Contains("mailbox ben") && e.Contains("At least one Recipient must be specified"));

            File.WriteAllText(file, "Username,Password,Server\r\nann,secret,127.0.0.1\r\n");
            // A missing column throws ImportException, and the message names the column.
            var missing = Assert.Throws<ImportException>(() => new Pop3MailboxImporter().Import(file));
            Assert.Contains("The column Port could not be found", missing.Message);
            // A file that does not exist also throws ImportException.
            Assert.Throws<ImportException>(() => new Pop3MailboxImporter().Import(file + ".none"));
        }

        [Fact]
        public void Pop3_GivesUpWhenCancelledAfterLogin()
        {
            var user = servers.NewUser();
            using (var connection = new Pop3Connection(user, "127.0.0.1", servers.Pop3Port, SslMode.Disabled, false, 10, true))
            {
                connection.Open(CancellationToken.None);
                Assert.True(connection.Login(ConnectorServers.Password, CancellationToken.None));
                // The token is already cancelled. Running the call on another task keeps a looping
                // STAT from blocking the test thread.
                var count = System.Threading.Tasks.Task.Run(() => connection.GetMessageCount(new CancellationToken(true)));
                // WhenAny returns the count task only if it ends within 10 seconds.
                Assert.True(System.Threading.Tasks.Task.WhenAny(count, System.Threading.Tasks.Task.Delay(10000)).Result == count, "STAT loops after cancellation");
                // The task's exception is an AggregateException; with ?. a task that succeeded
                // gives null and the check fails.
                Assert.IsType<Pop3Exception>(count.Exception?.InnerException);
                connection.Close(true, CancellationToken.None);
            }
        }

        [Fact]
        public void DownloadHistory_WithAnUnreadableDate_LoadsAsEmpty()
        {
            // The private static field caches the loaded history; clearing it forces the next
            // Current to read the file.
            var current = typeof(DownloadHistory).GetField("current", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // Kept so that it can be put back in the finally block and later tests still see their
            // history.
            var before = current.GetValue(null);
            var path = Path.Combine(AppData.ApplicationSettingsFolder, "DownloadHistory.xml");
            try
            {
                File.WriteAllText(path, "<downloadHistory version=\"4.2.9.36791\" xmlns=\"DownloadHistory\"><mailboxes><mailbox name=\"x\" serverName=\"h\"><messages><message id=\"1\" downloadDate=\"not a date\" /></messages></mailbox></mailboxes></downloadHistory>");
                current.SetValue(null, null);
                // The unreadable date is expected to give an empty history instead of an
                // exception.
                Assert.Equal(0, DownloadHistory.Current.Mailboxes.Count);
            }
            finally
            {
                current.SetValue(null, before);
                // Removes the bad file so that no later load reads it.
                File.Delete(path);
            }
        }
    }
}
