/*
 * Runs the connector's relay job against the fixture's POP3 server and SMTP sink, then checks what
 * the sink received, what stayed on the server, the download and failure histories, the folder
 * copies and the text log. Each test takes fresh users from NewUser, delivers messages to them,
 * writes settings with Configure, and then drives either the timer service or a single
 * MailboxRelayAgent through Relay. Users are not reused, so sink and log lookups filtered by user
 * name see only that test's messages. Results of the service's downloads are awaited by polling
 * the log or the sink with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
using TELTANOR.Tests.Ldap;
using Xunit;

namespace TELTANOR.Tests.ExchangeConnector
{
    /// <summary>
    /// The connector's relay job (018) from dovecot to the SMTP sink, as the service runs it.
    /// </summary>
    [Collection("Machine state")]
    public class RelayTests
    {
        /// <summary>
        /// The collection fixture, handed in by xUnit and shared by every test in the "Machine
        /// state" collection.
        /// </summary>
        readonly ConnectorServers servers;

        public RelayTests(ConnectorServers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Runs one mailbox's job on the calling thread; Single throws unless the loaded settings
        /// hold exactly one mailbox with this name.
        /// </summary>
        static void Relay(string user) =>
            new MailboxRelayAgent(AppSettings.Current.Download.Mailboxes.Single(m => m.Name == user)).RelayMessages(CancellationToken.None);

        /// <summary>
        /// Counts log lines that have the user between tabs followed by QUIT, one per finished POP3
        /// session, so the waits below can tell when each download cycle has ended.
        /// </summary>
        int Quits(string user) => servers.Log.Split('\n').Count(line => line.Contains("\t" + user + "\tQUIT\t"));

        [Fact]
        public void Download_RelaysEachNewMessageOnce_ToTheFixedRecipients_AndCopiesItToTheFolder()
        {
            string alice = servers.NewUser(), bob = servers.NewUser();
            servers.Deliver(alice, alice + " one");
            servers.Deliver(alice, alice + " two");
            servers.Deliver(bob, bob + " one");
            // Three-byte characters after the headers, so some fall across the boundary of two reads.
            var text = string.Concat(Enumerable.Repeat(new string('-', 98) + "\r\n", 20)) + string.Concat(Enumerable.Repeat(new string('€', 98) + "\r\n", 30));
            // The 20 dash lines make 2000 single-byte characters; the 30 euro lines take 296 bytes
            // each in UTF-8, 8880 bytes in all.
            servers.Deliver(bob, bob + " two", "To: bob@example.com\r\n\r\n" + text);
            // Alice has one fixed recipient and her messages are removed after download; Bob has
            // two recipients and keeps his messages on the server.
            servers.Configure(ConnectorServers.Mailbox(alice, "alice@example.com")
                + ConnectorServers.Mailbox(bob, "bob@example.com,carol@example.com", "leaveMessagesOnServer=\"true\""));

            using (var service = new MailRelayTimerService())
            {
                service.Start();
                // Starts a cycle at once instead of waiting for the timer.
                service.DownloadMail();
                ConnectorServers.WaitFor(() => Quits(alice) == 1 && Quits(bob) == 1);
                // Bob's two messages are still on the server, so this cycle tests that downloaded
                // messages are not relayed a second time; each subject is expected to arrive only
                // twice in total.
                service.DownloadMail();
                ConnectorServers.WaitFor(() => Quits(alice) == 2 && Quits(bob) == 2);
                service.Stop();
            }

            var aliceMessages = servers.Sunk("Subject: " + alice);
            var bobMessages = servers.Sunk("Subject: " + bob);
            Assert.Equal(2, aliceMessages.Count);
            Assert.Equal(2, bobMessages.Count);
            // The sink writes envelope lines ahead of the message; the envelope sender is expected
            // to be the address from the From header.
            Assert.All(aliceMessages, m => Assert.StartsWith("X-Envelope-From: sender@outside.example\r\nX-Envelope-To: alice@example.com\r\n", m));
            // Both fixed recipients go in one envelope, separated by a comma.
            Assert.All(bobMessages, m => Assert.Contains("X-Envelope-To: bob@example.com, carol@example.com\r\n", m));
            // The two messages are joined so the check passes whichever file holds the large
            // message.
            Assert.Contains(text, bobMessages[0] + bobMessages[1]);
            Assert.Contains("\r\n\r\nBody of " + alice + " one\r\n", aliceMessages[0] + aliceMessages[1]);

            Assert.Equal(0, servers.MessagesOnServer(alice));
            Assert.Equal(2, servers.MessagesOnServer(bob));
            // Bob's kept messages are both recorded, which is what stops the second cycle from
            // relaying them again.
            Assert.Equal(2, DownloadHistory.Current.Mailboxes[bob, "127.0.0.1"].Messages.Count);

            // Folder copies are written under the drop folder, then the server name, then the
            // mailbox name.
            var copies = Directory.GetFiles(Path.Combine(servers.DropFolder, "127.0.0.1", bob), "*.eml");
            Assert.Equal(2, copies.Length);
            Assert.StartsWith("From: Sender <sender@outside.example>\r\n", File.ReadAllText(copies[0]));
            // POP3 sends a body line that begins with a dot with a second dot added; these checks
            // expect ".signature" to come back with a single dot in both the copy and the relayed
            // message.
            Assert.Contains("\r\n.signature", File.ReadAllText(copies[0]));
            Assert.Contains("\r\n.signature\r\n", bobMessages[0]);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(servers.DropFolder, "127.0.0.1", alice), "*.eml").Length);
            Assert.Contains("Folder delivery succeeded writing message to " + servers.DropFolder, servers.Log);
            // Cast is needed because Messages is enumerated as untyped objects.
            Assert.Empty(FailureHistory.Current.Mailboxes[bob, "127.0.0.1"].Messages.Cast<FailureHistoryMessage>());
        }

        [Fact]
        public void AutoDetection_RelaysToTheDirectoryRecipientsInTheHeaders_OrElseToTheMarkedFallback()
        {
            LdapStandIn.Ensure();
            var user = servers.NewUser();
            // Three cases: an address expected in the directory (with an outside Cc), another
            // address of the same person, and an address nowhere in the directory.
            servers.Deliver(user, user + " direct", "To: alice@example.com\r\nCc: someone@outside.example");
            servers.Deliver(user, user + " proxy", "To: a.archer@example.com");
            servers.Deliver(user, user + " unknown", "To: nobody@outside.example");
            // The Mailbox helper has no parameter for fallback recipients, so the element is
            // spliced in before the closing tag.
            servers.Configure(ConnectorServers.Mailbox(user, attributes: "autoDetectRecipients=\"true\" useFallbackRecipients=\"true\" appendDeliveryFailureSubject=\"true\" appendDeliveryFailureHeader=\"true\"")
                .Replace("</mailbox>", "<fallbackRecipients><recipient name=\"Sales\" emailAddress=\"sales@example.com\" /></fallbackRecipients></mailbox>"));

            Relay(user);

            Assert.Contains("X-Envelope-To: alice@example.com\r\n", servers.Sunk("Subject: " + user + " direct").Single());
            // The second address is expected to resolve to the same person's primary address.
            Assert.Contains("X-Envelope-To: alice@example.com\r\n", servers.Sunk("Subject: " + user + " proxy").Single());
            var fallback = servers.Sunk("Subject: " + user + " unknown").Single();
            Assert.Contains("X-Envelope-To: sales@example.com\r\n", fallback);
            // With nobody found, the message goes to the fallback and is marked in both the
            // subject and an added header.
            Assert.Contains("Subject: " + user + " unknown [Exchange Connector Delivery Failure]\r\n", fallback);
            Assert.Contains("\r\nExchange-Connector-Status: Delivery Failure\r\n\r\nBody of " + user + " unknown", fallback);
            // All three messages count as handled and are removed, the fallback one included.
            Assert.Equal(0, servers.MessagesOnServer(user));
        }

        [Fact]
        public void WrongPassword_IsLogged_Counted_AndMailedToTheAdministrator()
        {
            var user = servers.NewUser();
            servers.Deliver(user, user + " waiting");
            servers.Configure(ConnectorServers.Mailbox(user, "alice@example.com", password: "wrong"));

            Relay(user);
            // Two runs give two failed logins.
            Relay(user);

            // The failure count grows once per run, so two runs give 2.
            Assert.Equal(2, FailureHistory.Current.Mailboxes[user, "127.0.0.1"].Failures[FailureMethod.Pop3Login].FailureCount);
            Assert.Contains("Unable to log in to the mailbox " + user + " on server 127.0.0.1.", servers.Log);
            var notices = servers.Sunk("Unable to log in to the mailbox " + user);
            // A notice is mailed on each failure, not only on the first.
            Assert.Equal(2, notices.Count);
            Assert.StartsWith("X-Envelope-From: admin@example.com\r\nX-Envelope-To: admin@example.com\r\n", notices[0]);
            Assert.Contains("Subject: POP3 login error (service host: " + Environment.MachineName + ")", notices[0]);
            Assert.Empty(servers.Sunk("Subject: " + user));
            // The message stays on the server and nothing is relayed.
            Assert.Equal(1, servers.MessagesOnServer(user));
        }

        [Fact]
        public void MessagesLeftOnTheServer_AreDeletedOnceTheirDaysHavePassed()
        {
            var user = servers.NewUser();
            servers.Deliver(user, user + " kept");
            servers.Configure(ConnectorServers.Mailbox(user, "alice@example.com", "leaveMessagesOnServer=\"true\" daysToLeaveOnServer=\"2\""));

            Relay(user);
            // This is the live history entry, so changing its DownloadDate backdates it without
            // editing any file.
            var entry = DownloadHistory.Current.Mailboxes[user, "127.0.0.1"].Messages[0];
            entry.DownloadDate = DateTime.Today.AddDays(-1);
            Relay(user);
            // One day old with a limit of 2, so the message stays.
            Assert.Equal(1, servers.MessagesOnServer(user));

            entry.DownloadDate = DateTime.Today.AddDays(-2);
            Relay(user);
            // At two days the message is removed from the server and its history entry is dropped,
            // while the relayed count stays at one.
            Assert.Equal(0, servers.MessagesOnServer(user));
            Assert.Equal(0, DownloadHistory.Current.Mailboxes[user, "127.0.0.1"].Messages.Count);
            Assert.Single(servers.Sunk("Subject: " + user));
        }

        [Fact]
        public void Timer_DownloadsOnlyInTheDownloadHours()
        {
            var user = servers.NewUser();
            servers.Deliver(user, user + " timed");
            var now = DateTime.Now;
            // One hour element for the current day and hour, marked on or off.
            string Hours(bool on) => $"<hours><hour dayOfWeek=\"{now.DayOfWeek}\" hourOfDay=\"{now.Hour}\" isDownloadHour=\"{(on ? "true" : "false")}\" /></hours>";
            // timer_Elapsed is private, so it is called through reflection with a null sender and
            // null arguments, which runs one tick without waiting for the timer.
            var elapsed = typeof(MailRelayTimerService).GetMethod("timer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic);

            servers.Configure(ConnectorServers.Mailbox(user, "alice@example.com"), Hours(false));
            using (var service = new MailRelayTimerService())
            {
                service.Start();
                elapsed.Invoke(service, new object[] { null, null });
                // With the current hour marked off, the tick only logs that it skipped.
                Assert.Contains("Download cycle skipped due to no matching download hour", servers.Log);

                servers.Configure(ConnectorServers.Mailbox(user, "alice@example.com"), Hours(true));
                elapsed.Invoke(service, new object[] { null, null });
                ConnectorServers.WaitFor(() => servers.Sunk("Subject: " + user).Count == 1);
                service.Stop();
            }

            // The settings hold only the one hour that was written.
            Assert.Equal(1, AppSettings.Current.Download.Hours.Count);
            // Any other slot reads as DownloadHour.Empty; for example, at hour 23 the next hour is
            // (23 + 1) % 24 = 0 on the same day of the week.
            Assert.Equal(DownloadHour.Empty, AppSettings.Current.Download.Hours[now.DayOfWeek, (now.Hour + 1) % 24]);
        }
    }
}
