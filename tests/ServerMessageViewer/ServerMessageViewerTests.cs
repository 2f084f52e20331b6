/*
 * Drives the POP3 message viewer's view models against the dovecot run by the shared
 * ConnectorServers fixture. Each test makes a new user, delivers messages, writes the settings
 * file with Configure, and picks the mailbox from the view model's list. The view models work on
 * background workers, so RunWorker starts a job and blocks until IsDownloading drops back to
 * false. Error message boxes end up in the trace, and MessageBoxRecorder collects them so they can
 * be asserted.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels;
using TELTANOR.Tests.ExchangeConnector;
using Xunit;

namespace TELTANOR.Tests.ServerMessageViewer
{
    /// <summary>
    /// The viewer's view models against the connector's dovecot; the mailbox is picked from the settings file as the
    /// window's list offers it.
    /// </summary>
    [Collection("Machine state")]
    public class ServerMessageViewerTests
    {
        /// <summary>
        /// Records what the view models show in message boxes (the WPF stand-in writes them to the trace).
        /// </summary>
        private sealed class MessageBoxRecorder : TraceListener
        {
            /// <summary>
            /// Access is locked because trace writes can come from a worker thread while the test
            /// thread reads the text.
            /// </summary>
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        /// <summary>
        /// Fixture that owns the dovecot servers, their work directory and the settings file,
        /// shared across this collection.
        /// </summary>
        private readonly ConnectorServers servers;

        public ServerMessageViewerTests(ConnectorServers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Starts a job of a view model and waits until its worker clears IsDownloading.
        /// </summary>
        private static void RunWorker(INotifyPropertyChanged viewModel, Func<bool> isDownloading, Action start)
        {
            using (var done = new ManualResetEventSlim())
            {
                // Only an IsDownloading change whose new value is false sets the event, so the
                // change to true when the job starts is ignored.
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (e.PropertyName == "IsDownloading" && !isDownloading())
                        done.Set();
                };
                // The handler is subscribed before start, so even a job that finishes at once
                // still signals.
                viewModel.PropertyChanged += handler;
                start();
                // The test fails after 60 seconds instead of hanging when the worker never clears
                // IsDownloading.
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
                viewModel.PropertyChanged -= handler;
            }
        }

        private ServerMessageViewerViewModel Connect(string user, string password = ConnectorServers.Password)
        {
            // Configure runs before the view model is built, so Mailboxes holds just this one
            // entry for Single to take.
            servers.Configure(ConnectorServers.Mailbox(user, password: password));
            var viewModel = new ServerMessageViewerViewModel();
            viewModel.SelectedMailbox = viewModel.Mailboxes.Single();
            RunWorker(viewModel, () => viewModel.IsDownloading, viewModel.LoadMessages);
            return viewModel;
        }

        [Fact]
        public void ConnectListsTheMailboxMessagesAndDetailsLoadOneOfThem()
        {
            var user = servers.NewUser();
            servers.Deliver(user, "Second");
            // A multipart message with a plain part and an HTML part. The HTML part carries an
            // onclick handler, a script element, a link calling bad(), a bold tag and non-ASCII
            // text, so the test can check what the details view keeps and what it strips.
            var html = "From: Bob <bob@example.org>\r\nSubject: Html\r\nMIME-Version: 1.0\r\nContent-Type: multipart/alternative; boundary=\"b\"\r\n\r\n" +
                "--b\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nPlain greetings\r\n--b\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" +
                "<p onclick=\"steal()\">Gr\u00fc\u00dfe</p><script>alert(1)</script><a href=\"java script:bad()\">x</a><b>kept</b>\r\n--b--\r\n";
            // doveadm save reads the raw message from standard input and stores it in the user's
            // mailbox, using the connector's dovecot configuration.
            using (var save = Process.Start(new ProcessStartInfo("doveadm", $"-c \"{Path.Combine(servers.Work, "pop3", "dovecot.conf")}\" save -u {user}") { UseShellExecute = false, RedirectStandardInput = true }))
            {
                save.StandardInput.Write(html);
                save.StandardInput.Close();
                save.WaitForExit();
            }

            var viewer = Connect(user);
            // The subjects are sorted because the order of the listed messages is not what this
            // test checks.
            Assert.Equal(new[] { "Html", "Second" }, viewer.Messages.Select(m => m.Subject).OrderBy(s => s));
            Assert.All(viewer.Messages, m => Assert.False(string.IsNullOrEmpty(m.MessageId)));

            viewer.SelectedMessage = viewer.Messages.Single(m => m.Subject == "Html");
            var details = new MessageDetailsViewModel { Mailbox = viewer.SelectedMailbox, Message = viewer.SelectedMessage };
            RunWorker(details, () => details.IsDownloading, details.LoadMessage);

            Assert.True(details.IsMessageLoaded);
            Assert.Contains("Subject: Html", details.MessageSource);
            Assert.Equal("Plain greetings", details.MessagePlainText.Trim());
            // ü and ß come out as the decimal character references 252 and 223.
            Assert.Contains("Gr&#252;&#223;e", details.MessageHtml);
            Assert.Contains("<b>kept</b>", details.MessageHtml);
            // The script element, its alert call, the onclick attribute and the link's bad() call
            // must all be gone from the shown HTML, while the harmless <b> element stays.
            foreach (var unsafeText in new[] { "script", "alert", "onclick", "bad()" })
                Assert.DoesNotContain(unsafeText, details.MessageHtml);
        }

        [Fact]
        public void DeleteRemovesTheSelectedMessageFromTheServer()
        {
            var user = servers.NewUser();
            servers.Deliver(user, "Keep");
            servers.Deliver(user, "Remove");
            var viewer = Connect(user);
            viewer.SelectedMessage = viewer.Messages.Single(m => m.Subject == "Remove");
            // This fires when the worker reports that it is logging in, so the selection is
            // cleared in the middle of the job. The assertions below require that the message
            // selected at the start is still the one deleted.
            viewer.PropertyChanged += (s, e) =>
            {
                // The user clears the list's selection while the worker logs in.
                if (e.PropertyName == "StatusText" && viewer.StatusText == "Logging into mailbox...")
                    viewer.SelectedMessage = null;
            };

            RunWorker(viewer, () => viewer.IsDownloading, viewer.DeleteSelectedMessage);

            Assert.Equal(new[] { "Keep" }, viewer.Messages.Select(m => m.Subject));
            // The count is checked on the server too, not only in the view model's list.
            Assert.Equal(1, servers.MessagesOnServer(user));
        }

        [Fact]
        public void AnUnreachableServerEndsDetailsAndDeleteWithTheMessageKept()
        {
            var user = servers.NewUser();
            servers.Deliver(user, "Kept");
            var viewer = Connect(user);
            viewer.SelectedMessage = viewer.Messages.Single();
            // A free port has no listener, so both the details load and the delete fail to
            // connect.
            viewer.SelectedMailbox.ServerPort = ConnectorServers.FreePort();

            var details = new MessageDetailsViewModel { Mailbox = viewer.SelectedMailbox, Message = viewer.SelectedMessage };
            RunWorker(details, () => details.IsDownloading, details.LoadMessage);
            Assert.False(details.IsMessageLoaded);

            var recorder = new MessageBoxRecorder();
            Trace.Listeners.Add(recorder);
            try
            {
                RunWorker(viewer, () => viewer.IsDownloading, viewer.DeleteSelectedMessage);
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
            }
            // The failed delete is reported through a message box, and the message stays on the
            // server.
            Assert.Contains("Unable to connect to the specified POP3 server.", recorder.Text.ToString());
            Assert.Equal(1, servers.MessagesOnServer(user));
        }

        [Fact]
        public void ConnectingAgainWhileTheLastLoginHangsListsTheNewMailboxWithoutAnError()
        {
            var user = servers.NewUser();
            servers.Deliver(user, "Listed");
            // A listener that accepts the connection, greets and then stays silent. Port 0 lets
            // the system pick a free port.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // Two mailboxes are configured: silent, on the listener's port, and the real user.
            servers.Configure(ConnectorServers.Mailbox("silent", port: ((IPEndPoint)silent.LocalEndpoint).Port) + ConnectorServers.Mailbox(user));
            var viewer = new ServerMessageViewerViewModel();
            viewer.SelectedMailbox = viewer.Mailboxes.Single(m => m.Name == "silent");
            var recorder = new MessageBoxRecorder();
            Trace.Listeners.Add(recorder);
            try
            {
                viewer.LoadMessages();
                using (var client = silent.AcceptTcpClient())
                {
                    // Greets, then leaves the login unanswered until the new run has started.
                    client.GetStream().Write(Encoding.ASCII.GetBytes("+OK ready\r\n"), 0, 11);
                    // Reads the login command the viewer sends and leaves it unanswered.
                    client.GetStream().Read(new byte[100], 0, 100);
                    // The first run is cancelled and the real mailbox selected while its login
                    // still waits.
                    viewer.CancelActiveDownloads();
                    viewer.SelectedMailbox = viewer.Mailboxes.Single(m => m.Name == user);
                    // The silent connection closes only after the new run has set IsDownloading,
                    // so the old run fails while the new one is active. The test expects that
                    // failure to raise no message box and to leave the new list intact.
                    viewer.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "IsDownloading" && viewer.IsDownloading)
                            client.Close();
                    };
                    RunWorker(viewer, () => viewer.IsDownloading, viewer.LoadMessages);
                }
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
                silent.Stop();
            }
            Assert.Equal(new[] { "Listed" }, viewer.Messages.Select(m => m.Subject));
            // An empty trace means no message box at all, including none from the cancelled run.
            Assert.Equal(string.Empty, recorder.Text.ToString());
        }

        [Fact]
        public void WrongPasswordIsReported()
        {
            var user = servers.NewUser();
            servers.Deliver(user, "Unseen");
            var recorder = new MessageBoxRecorder();
            Trace.Listeners.Add(recorder);
            try
            {
                // A failed login leaves Messages null, and the error reaches the trace.
                Assert.Null(Connect(user, "wrong").Messages);
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
            }
            Assert.Contains("Unable to log into the mailbox.", recorder.Text.ToString());
        }
    }
}
