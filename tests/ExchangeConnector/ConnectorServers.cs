using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;
using Xunit;

namespace TELTANOR.Tests.ExchangeConnector
{
    /// <summary>
    /// The tests that share the machine's state run one at a time: the activation stores of both activation libraries (the
    /// connector service's among them), the product that the AppInformation classes name, the connector's settings
    /// folder and IPC name, and the Click to Dial settings with the stand-in phone on port 80.
    /// </summary>
    [CollectionDefinition("Machine state")]
    public class MachineStateCollection : ICollectionFixture<ConnectorServers>, ICollectionFixture<ClickToDial.PhoneFixture>
    {
    }

    /// <summary>
    /// The Exchange Connector's servers on 127.0.0.1: dovecot as the POP3 server (stubs/pop3) and the SMTP sink that
    /// stands in for Exchange (stubs/smtp, relaying only to example.com). Writes the connector's settings file; the
    /// settings folder's files are put back afterwards.
    /// </summary>
    public sealed class ConnectorServers : IDisposable
    {
        public const string Password = "secret";
        public static readonly string Root = FindRoot();
        static readonly string[] settingsFiles = { "Configuration.xml", "DownloadHistory.xml", "FailureHistory.xml" };
        readonly Dictionary<string, byte[]> savedSettings = new Dictionary<string, byte[]>();
        readonly string pop3State;
        readonly Process sink;
        readonly Process machineLock;
        int userCount;

        public ConnectorServers()
        {
            // The settings folder, the activation store and the service's IPC name are the machine's: test runs that
            // share a machine take turns, each holding the lock while its test process lives.
            machineLock = Process.Start(new ProcessStartInfo("flock", $"-o /tmp/teltanor-exchange-connector.lock -c \"echo locked; while kill -0 {Process.GetCurrentProcess().Id}; do sleep 1; done\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.Equal("locked", machineLock.StandardOutput.ReadLine());
            Work = Path.Combine(Path.GetTempPath(), "teltanor-ec-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Work);
            pop3State = Path.Combine(Work, "pop3");
            // dovecot rereads its users file at most once a second, so all of them are there from the start
            Directory.CreateDirectory(pop3State);
            File.WriteAllLines(Path.Combine(pop3State, "users"), Enumerable.Range(1, 40).Select(i => "user" + i.ToString("00") + ":{PLAIN}" + Password));
            Pop3Port = FreePort();
            SmtpPort = FreePort();
            Run("/bin/bash", $"\"{Root}/stubs/pop3/start.sh\" {Pop3Port} \"{pop3State}\"");
            sink = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{Root}/stubs/smtp/smtpsink.py\" {SmtpPort} \"{SinkFolder}\" example.com")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.Equal("listening", sink.StandardOutput.ReadLine());

            AppData.EnsureFolderExists();
            foreach (var name in settingsFiles)
            {
                var path = Path.Combine(AppData.ApplicationSettingsFolder, name);
                if (File.Exists(path))
                {
                    savedSettings[name] = File.ReadAllBytes(path);
                    File.Delete(path);
                }
            }
            // written before the settings are first read, which starts the text log in Work/logs
            Directory.CreateDirectory(LogFolder);
            Directory.CreateDirectory(DropFolder);
            File.WriteAllText(SettingsPath, SettingsXml(string.Empty));
            Assert.NotNull(AppSettings.Current);
        }

        public string Work { get; }
        public int Pop3Port { get; }
        public int SmtpPort { get; }
        public string SinkFolder => Path.Combine(Work, "sink");
        public string DropFolder => Path.Combine(Work, "drop");
        public string LogFolder => Path.Combine(Work, "logs");
        public static string SettingsPath => Path.Combine(AppData.ApplicationSettingsFolder, "Configuration.xml");

        public string Log => string.Join("\n", Directory.GetFiles(LogFolder).Select(ReadShared));

        /// <summary>
        /// A POP3 user of its own, with the password "secret". The names have one length, so none starts another.
        /// </summary>
        public string NewUser() => "user" + Interlocked.Increment(ref userCount).ToString("00");

        public void Deliver(string user, string subject, string headers = null)
        {
            headers = headers ?? "To: " + user + "@example.com";
            var message = "From: Sender <sender@outside.example>\r\n" + headers + "\r\nSubject: " + subject + "\r\n\r\nBody of " + subject + "\r\n.signature\r\n";
            Run("doveadm", $"-c \"{pop3State}/dovecot.conf\" save -u {user}", message);
        }

        /// <summary>
        /// The messages the sink received whose text contains the given text.
        /// </summary>
        public List<string> Sunk(string text) =>
            Directory.Exists(SinkFolder)
                ? Directory.GetFiles(SinkFolder, "*.eml").OrderBy(f => f).Select(File.ReadAllText).Where(m => m.Contains(text)).ToList()
                : new List<string>();

        public static string Mailbox(string user, string recipients = null, string attributes = "", string password = Password, int port = 0) =>
            $"<mailbox name=\"{user}\" serverName=\"127.0.0.1\" serverPort=\"{port}\" password=\"{new Pop3Mailbox { Password = password }.EncryptedPassword}\" sslMode=\"Disabled\" timeout=\"10\" {attributes}><recipients>"
            + string.Concat((recipients ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => $"<recipient name=\"{r}\" emailAddress=\"{r}\" />"))
            + "</recipients></mailbox>";

        /// <summary>
        /// Writes the settings file with these mailboxes and reloads it.
        /// </summary>
        public void Configure(string mailboxes, string downloadElements = "")
        {
            File.WriteAllText(SettingsPath, SettingsXml(mailboxes, downloadElements));
            AppSettings.RefreshSettings();
        }

        /// <summary>
        /// The settings with these mailboxes (server port 0 means dovecot's) and the servers of this fixture.
        /// </summary>
        public string SettingsXml(string mailboxes, string downloadElements = "") =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration version=\"4.2.9.36791\">"
            + $"<deliveryFailures emailAdministrator=\"true\" includeMessageData=\"false\" />"
            + $"<download interval=\"1\" maxConnections=\"2\"><mailboxes>{mailboxes.Replace("serverPort=\"0\"", $"serverPort=\"{Pop3Port}\"")}</mailboxes>{downloadElements}</download>"
            + $"<delivery exchangeServer=\"127.0.0.1\" smtpPort=\"{SmtpPort}\"><customRecipientHeaders><header>X-Original-To</header></customRecipientHeaders>"
            + $"<folderDelivery enabled=\"true\" folderPath=\"{DropFolder}\" /></delivery>"
            + $"<logging sendFatalErrorReports=\"false\"><textFile enabled=\"true\" folderPath=\"{LogFolder}\" loggingLevel=\"Verbose\" /></logging>"
            + "<autoUpdate enabled=\"false\" /><administratorEmail>admin@example.com</administratorEmail></configuration>";

        public int MessagesOnServer(string user)
        {
            using (var connection = new Pop3Connection(user, "127.0.0.1", Pop3Port, SslMode.Disabled, false, 10, true))
            {
                connection.Open(CancellationToken.None);
                Assert.True(connection.Login(Password, CancellationToken.None));
                var count = connection.GetMessageCount(CancellationToken.None);
                connection.Close(false, CancellationToken.None);
                return count;
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        static string Run(string file, string arguments, string input = null)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                if (input != null)
                    process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
                return output;
            }
        }

        static string FindRoot()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return root;
        }

        public void Dispose()
        {
            sink.Kill();
            sink.WaitForExit();
            var pidFile = Path.Combine(pop3State, "run", "master.pid");
            if (File.Exists(pidFile))
                Process.Start("kill", File.ReadAllText(pidFile).Trim()).WaitForExit();
            foreach (var name in settingsFiles)
            {
                var path = Path.Combine(AppData.ApplicationSettingsFolder, name);
                if (savedSettings.TryGetValue(name, out var content))
                    File.WriteAllBytes(path, content);
                else if (File.Exists(path))
                    File.Delete(path);
            }
            machineLock.Kill();
        }
    }
}
