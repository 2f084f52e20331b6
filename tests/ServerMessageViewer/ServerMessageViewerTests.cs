using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels;
using Xunit;

namespace TELTANOR.Tests.ServerMessageViewer
{
    /// <summary>
    /// dovecot-pop3d on 127.0.0.1 (started by stubs/pop3/start.sh), with one mailbox per test.
    /// </summary>
    public sealed class Pop3ServerFixture : IDisposable
    {
        public const string Password = "secret";
        public const string HtmlMessage =
            "From: Bob <bob@example.org>\r\nTo: lister@corp.example\r\nSubject: Html\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/alternative; boundary=\"b\"\r\n\r\n" +
            "--b\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nPlain greetings\r\n" +
            "--b\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" +
            "<p onclick=\"steal()\">Gr\u00fc\u00dfe</p><script>alert(1)</script><a href=\"java script:bad()\">x</a><b>kept</b>\r\n--b--\r\n";

        private readonly string state;

        public Pop3ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            state = Path.Combine(Path.GetTempPath(), "teltanor-viewer-pop3-" + Port);

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "pop3", "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Run("bash", $"\"{Path.Combine(root, "stubs", "pop3", "start.sh")}\" {Port} \"{state}\"", null);
            File.WriteAllText(Path.Combine(state, "users"), "lister:{PLAIN}secret\ncarol:{PLAIN}secret\n");

            Deliver("lister", HtmlMessage);
            Deliver("lister", "From: ann@example.org\r\nSubject: Second\r\n\r\nTwo\r\n");
            Deliver("carol", "From: ann@example.org\r\nSubject: Keep\r\n\r\nKeep me\r\n");
            Deliver("carol", "From: ann@example.org\r\nSubject: Remove\r\n\r\nRemove me\r\n");
        }

        public int Port { get; }

        public Pop3Mailbox Mailbox(string name, string password = Password) =>
            new Pop3Mailbox { Name = name, Password = password, ServerName = "127.0.0.1", ServerPort = Port, SslMode = SslMode.Disabled, DisableAPop = true };

        private void Deliver(string user, string message) =>
            Run("doveadm", $"-c \"{Path.Combine(state, "dovecot.conf")}\" save -u {user}", message);

        private static void Run(string file, string arguments, string input)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            var pidFile = Path.Combine(state, "run", "master.pid");
            if (File.Exists(pidFile))
            {
                var master = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()));
                master.Kill();
                master.WaitForExit();
            }
            Directory.Delete(state, true);
        }
    }

    public class ServerMessageViewerTests : IClassFixture<Pop3ServerFixture>
    {
        /// <summary>
        /// Records what the view models show in message boxes (the WPF stand-in writes them to the trace).
        /// </summary>
        private sealed class MessageBoxRecorder : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        private readonly Pop3ServerFixture server;

        public ServerMessageViewerTests(Pop3ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Starts a job of a view model and waits until its worker clears IsDownloading.
        /// </summary>
        private static void RunWorker(INotifyPropertyChanged viewModel, Func<bool> isDownloading, Action start)
        {
            using (var done = new ManualResetEventSlim())
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (e.PropertyName == "IsDownloading" && !isDownloading())
                        done.Set();
                };
                viewModel.PropertyChanged += handler;
                start();
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
                viewModel.PropertyChanged -= handler;
            }
        }

        private ServerMessageViewerViewModel Connect(Pop3Mailbox mailbox)
        {
            var viewModel = new ServerMessageViewerViewModel { SelectedMailbox = mailbox };
            RunWorker(viewModel, () => viewModel.IsDownloading, viewModel.LoadMessages);
            return viewModel;
        }

        [Fact]
        public void ConnectListsTheMailboxMessagesAndDetailsLoadOneOfThem()
        {
            var viewer = Connect(server.Mailbox("lister"));
            Assert.Equal(new[] { "Html", "Second" }, viewer.Messages.Select(m => m.Subject).OrderBy(s => s));
            Assert.All(viewer.Messages, m => Assert.False(string.IsNullOrEmpty(m.MessageId)));

            viewer.SelectedMessage = viewer.Messages.Single(m => m.Subject == "Html");
            var details = new MessageDetailsViewModel { Mailbox = viewer.SelectedMailbox, Message = viewer.SelectedMessage };
            RunWorker(details, () => details.IsDownloading, details.LoadMessage);

            Assert.True(details.IsMessageLoaded);
            Assert.Contains("Subject: Html", details.MessageSource);
            Assert.Equal("Plain greetings", details.MessagePlainText.Trim());
            Assert.Contains("Gr&#252;&#223;e", details.MessageHtml);
            Assert.Contains("<b>kept</b>", details.MessageHtml);
            foreach (var unsafeText in new[] { "script", "alert", "onclick", "bad()" })
                Assert.DoesNotContain(unsafeText, details.MessageHtml);
        }

        [Fact]
        public void DeleteRemovesTheSelectedMessageFromTheServer()
        {
            var viewer = Connect(server.Mailbox("carol"));
            viewer.SelectedMessage = viewer.Messages.Single(m => m.Subject == "Remove");

            RunWorker(viewer, () => viewer.IsDownloading, viewer.DeleteSelectedMessage);

            Assert.Equal(new[] { "Keep" }, viewer.Messages.Select(m => m.Subject));
            Assert.Equal(new[] { "Keep" }, Connect(server.Mailbox("carol")).Messages.Select(m => m.Subject));
        }

        [Fact]
        public void WrongPasswordIsReported()
        {
            var recorder = new MessageBoxRecorder();
            Trace.Listeners.Add(recorder);
            try
            {
                var viewer = Connect(server.Mailbox("lister", "wrong"));
                Assert.Null(viewer.Messages);
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
            }
            Assert.Contains("Unable to log into the mailbox.", recorder.Text.ToString());
        }
    }
}
