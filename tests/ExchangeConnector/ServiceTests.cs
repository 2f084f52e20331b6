/*
 * Starts the built connector service and checks three paths end to end. The first is a download
 * requested over IPC plus a settings reload through the service controller. The second is the
 * update timer calling an HTTP update endpoint and mailing the administrator. The third is an
 * unhandled exception being reported to a telemetry endpoint and written to the text log. Every
 * test uses the POP3 server, SMTP sink, settings file and work folder of the shared
 * ConnectorServers fixture. They run in the machine-state collection so only one of them touches
 * the settings and the activation store at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json.Linq;
using TELTANOR.Components;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.Service;
using Xunit;

namespace TELTANOR.Tests.ExchangeConnector
{
    /// <summary>
    /// The Exchange Connector service (002) from its start: under mono-service, with its update timer, and its
    /// fatal-error reporting.
    /// </summary>
    [Collection("Machine state")]
    public class ServiceTests
    {
        /// <summary>
        /// Uses the same build configuration as the tests. For a base directory of
        /// ".../bin/Debug/net48/", the trimmed path's parent is "Debug", giving
        /// Root/TELTANOR.ExchangeConnector.Service/bin/Debug/net48.
        /// </summary>
        static readonly string serviceFolder = Path.Combine(ConnectorServers.Root, "TELTANOR.ExchangeConnector.Service", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name, "net48");
        /// <summary>
        /// The activation store in which the service records its TEXCS product entry.
        /// </summary>
        static readonly string storePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", "Activation.xml");
        readonly ConnectorServers servers;

        public ServiceTests(ConnectorServers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Does nothing when the store or its TEXCS entry is missing. Otherwise it applies the edit
        /// and resets the file attributes so that Save can overwrite it.
        /// </summary>
        static void EditStore(Action<XmlElement> edit)
        {
            if (!File.Exists(storePath))
                return;
            var doc = new XmlDocument();
            doc.Load(storePath);
            if (doc.DocumentElement.SelectSingleNode("product[@id='TEXCS']") is XmlElement product)
            {
                edit(product);
                File.SetAttributes(storePath, FileAttributes.Normal);
                doc.Save(storePath);
            }
        }

        /// <summary>
        /// --no-daemon keeps the service in this process so that Stop can signal it and wait on it.
        /// The -l option puts mono-service's lock file in this run's work folder.
        /// </summary>
        Process StartService(string lockFile) =>
            Process.Start(new ProcessStartInfo("mono-service", $"-d:\"{serviceFolder}\" -l:\"{lockFile}\" --no-daemon TELTANOR.ExchangeConnector.Service.exe") { UseShellExecute = false });

        /// <summary>
        /// Stops the service as the service manager would, and ends its host if it does not go.
        /// </summary>
        static bool Stop(Process service)
        {
            // SIGTERM asks mono-service to stop the service. If the process is still alive after
            // 20 s it is killed and false is returned, which fails the caller's assertion.
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            if (service.WaitForExit(20000))
                return true;
            service.Kill();
            return false;
        }

        /// <summary>
        /// Turns any failure of the IPC call into false, so WaitFor keeps polling until the service
        /// answers.
        /// </summary>
        static bool Sent(Func<bool> call)
        {
            try
            {
                return call();
            }
            catch (Exception)
            {
                return false;
            }
        }

        [Fact]
        public void Service_RunsOnAFreshTrial_DownloadsWhenAskedOverIpc_AndRereadsItsSettings()
        {
            // Removing the product entry makes the service start on a fresh trial.
            EditStore(product => product.ParentNode.RemoveChild(product));
            string first = servers.NewUser(), second = servers.NewUser();
            servers.Deliver(first, first + " one");
            servers.Deliver(second, second + " one");
            // Both users have a message waiting, but only the first is configured, so only its
            // message may be relayed at first.
            servers.Configure(ConnectorServers.Mailbox(first, "alice@example.com"));
            var lockFile = Path.Combine(servers.Work, "service.lock");
            var controller = new ExchangeConnectorServiceController();

            using (var service = StartService(lockFile))
            {
                try
                {
                    ConnectorServers.WaitFor(() => Sent(controller.DownloadNow));
                    ConnectorServers.WaitFor(() => servers.Sunk("Subject: " + first).Count == 1);

                    // The settings file is rewritten outside the service, so the second mailbox is
                    // only seen after RefreshConfiguration.
                    File.WriteAllText(ConnectorServers.SettingsPath, servers.SettingsXml(ConnectorServers.Mailbox(first, "alice@example.com") + ConnectorServers.Mailbox(second, "bob@example.com")));
                    Assert.True(controller.RefreshConfiguration());
                    Assert.True(controller.DownloadNow());
                    ConnectorServers.WaitFor(() => servers.Sunk("Subject: " + second).Count == 1);
                }
                finally
                {
                    Assert.True(Stop(service));
                }
            }

            // After the reload and second download, the first user's message has still been
            // relayed once, not twice.
            Assert.Single(servers.Sunk("Subject: " + first));
            // The test wrote the file as UTF-8 with no byte order mark, so a leading FF FE (the
            // UTF-16 little-endian mark) shows that the service saved the settings again.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(ConnectorServers.SettingsPath).Take(2));
            // Running on a fresh trial has written a new product entry to the store.
            Assert.Contains("TEXCS", File.ReadAllText(storePath));

            EditStore(product => product.ParentNode.RemoveChild(product));
        }

        /// <summary>
        /// Runs in an app domain whose configuration file names the update service.
        /// </summary>
        public class UpdateCheck : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the second app domain through a MarshalByRefObject proxy. It calls the
            /// private elapsed handler directly instead of waiting for the timer interval. WaitFor
            /// fails the test after 30 s if no update is reported.
            /// </summary>
            public bool Run()
            {
                AppInformation.EntryAssembly = typeof(AutoUpdateTimerService).Assembly;
                var timer = new AutoUpdateTimerService();
                typeof(AutoUpdateTimerService).GetMethod("autoUpdateTimer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(timer, new object[] { null, null });
                ConnectorServers.WaitFor(() => timer.IsUpdateAvailable);
                return timer.IsUpdateAvailable;
            }
        }

        [Fact]
        public void UpdateTimer_AsksTheUpdateService_AndTellsTheAdministratorOfANewerVersion()
        {
            var folder = Path.Combine(servers.Work, "updates");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Setup.msi"), new byte[1000]);
            const string component = "6f1c2d3e-4b5a-4c7d-9e8f-0a1b2c3d4e5f";
            File.WriteAllText(Path.Combine(folder, "data.json"), "{\"products\": [{\"productName\": \"TELTANOR Exchange Connector\", \"applicationComponentId\": \"" + component + "\", \"latestVersion\": \"4.3.0.0\", \"file\": \"Setup.msi\"}]}");
            // Auto-update is turned on with a next check time already in the past, so a check is
            // due at once.
            File.WriteAllText(ConnectorServers.SettingsPath, servers.SettingsXml(string.Empty)
                .Replace("<autoUpdate enabled=\"false\" />", "<autoUpdate enabled=\"true\" interval=\"7\" nextCheckTime=\"2020-01-01T00:00:00Z\" />"));
            var server = Process.Start(new ProcessStartInfo("python3", $"\"{ConnectorServers.Root}/stubs/update_server.py\" \"{folder}/data.json\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // The server's first output line is "listening on " followed by its base address.
                var url = server.StandardOutput.ReadLine().Replace("listening on ", "") + "/api/v2/AutoUpdate/LatestVersion";
                var config = Path.Combine(folder, "service.config");
                File.WriteAllText(config, "<configuration><configSections><section name=\"autoUpdate\" type=\"TELTANOR.Components.AutoUpdate.AutoUpdateConfiguration, TELTANOR.Components.AutoUpdate\" /></configSections>"
                    + $"<autoUpdate url=\"{url}\" applicationComponentId=\"{component}\" /></configuration>");
                // The new domain shares this ApplicationBase so the test assembly loads there. Its
                // config file supplies the update URL, which the default domain's config does not.
                var domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                var check = (UpdateCheck)domain.CreateInstanceAndUnwrap(typeof(UpdateCheck).Assembly.FullName, typeof(UpdateCheck).FullName);

                Assert.True(check.Run());
                ConnectorServers.WaitFor(() => servers.Sunk("Subject: Update available").Count == 1);
                // The notice subject names this machine as the service host and goes to the
                // administrator address from the settings.
                var notice = servers.Sunk("Subject: Update available (service host: " + Environment.MachineName + ")").Single();
                Assert.Contains("A new version of the software (4.3.0.0) is available for download at: http://127.0.0.1:", notice);
                Assert.Contains("X-Envelope-To: admin@example.com", notice);
            }
            finally
            {
                // the domain is left loaded: unloading it under Mono while its mail and log threads wind down can bring the process down
                server.Kill();
                server.WaitForExit();
            }
        }

        /// <summary>
        /// Invokes the service program's entry point in the host process, then throws on a new
        /// thread where nothing catches the exception. The 30 s sleep gives the service's handler
        /// time to act before the process would otherwise end.
        /// </summary>
        const string CrashHost = @"
using System;
using System.Reflection;
using System.Threading;
class CrashHost
{
    // Starts the service program as its host would, then fails on a thread of its own.
    static void Main(string[] args)
    {
        Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, null);
        new Thread(() => { throw new InvalidOperationException(""A fault that nothing handles""); }).Start();
        Thread.Sleep(30000);
    }
}";

        [Fact]
        public void FatalError_IsLogged_AndReportedThroughTelemetry_BeforeTheServiceEnds()
        {
            var folder = Path.Combine(servers.Work, "crash");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "CrashHost.cs"), CrashHost);
            using (var compiler = Process.Start(new ProcessStartInfo("mcs", $"-out:\"{folder}/CrashHost.exe\" \"{folder}/CrashHost.cs\"") { UseShellExecute = false }))
                compiler.WaitForExit();
            // The host logs to a folder of its own: this process writes the connector's log as well (every trace of the
            // process goes to it), and two processes appending to one file write over each other's lines.
            var logs = Directory.CreateDirectory(Path.Combine(folder, "logs")).FullName;
            // Fatal error reports are turned on, and the fixture's log folder is swapped for the
            // host's own folder throughout the settings.
            File.WriteAllText(ConnectorServers.SettingsPath, servers.SettingsXml(string.Empty).Replace("sendFatalErrorReports=\"false\"", "sendFatalErrorReports=\"true\"").Replace(servers.LogFolder, logs));
            // The telemetry sink writes each report it receives under folder/reports and prints
            // its listening address first.
            var sink = Process.Start(new ProcessStartInfo("python3", $"\"{ConnectorServers.Root}/stubs/telemetry_sink.py\" \"{folder}/reports\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                var url = sink.StandardOutput.ReadLine().Replace("listening on ", "") + "/api/v2/Telemetry/";
                // The config is named after the executable so that the runtime uses it as the
                // host's application config.
                File.WriteAllText(Path.Combine(folder, "CrashHost.exe.config"), "<configuration><configSections><section name=\"telemetry\" type=\"TELTANOR.Components.Telemetry.Configuration.TelemetrySection, TELTANOR.Components.Telemetry\" /></configSections>"
                    + $"<telemetry url=\"{url}\" collectMinidump=\"false\" /></configuration>");
                var start = new ProcessStartInfo("mono", $"\"{folder}/CrashHost.exe\" \"{serviceFolder}/TELTANOR.ExchangeConnector.Service.exe\"") { UseShellExecute = false };
                // MONO_PATH lets the host resolve the service's assemblies from the service's
                // build folder.
                start.EnvironmentVariables["MONO_PATH"] = serviceFolder;
                using (var host = Process.Start(start))
                {
                    Assert.True(host.WaitForExit(30000));
                    // The host must end within 30 s with exit code 1.
                    Assert.Equal(1, host.ExitCode);
                }

                // report-1.json is the first report the sink saved; its severity and exception
                // type must match the unhandled fault.
                var report = JObject.Parse(File.ReadAllText(Path.Combine(folder, "reports", "report-1.json")));
                Assert.Equal("Fatal", (string)report["severity"]);
                Assert.Equal("System.InvalidOperationException", (string)report["exceptionType"]);
                Assert.Contains("A fault that nothing handles", string.Join("\n", Directory.GetFiles(logs).Select(ConnectorServers.ReadShared)));
            }
            finally
            {
                sink.Kill();
                sink.WaitForExit();
            }
        }
    }
}
