/*
 * The fixture prepares and starts an update server for the AutoUpdate tests. It writes one
 * 150,000-byte pseudo-random payload as two MSI files and a data.json listing three products. It
 * starts the Python update server on that file and reads the address the server prints. It puts
 * stubs/bin first on PATH so an msiexec there logs its arguments. Last, it writes a configuration
 * declaring the autoUpdate section and creates an app domain that uses it. The tests reach the
 * update clients only through the UpdateRunner proxy in that domain, which returns plain strings.
 * GetLatestVersion must run before DownloadUpdate or LaunchInstaller, because it creates the
 * client they share.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using TELTANOR.AutoUpdate.Core;
using TELTANOR.AutoUpdate.Windows.Forms;
using TELTANOR.Components.AutoUpdate;
using TELTANOR.Tests.WindowsForms;
using Xunit;
using CoreService = TELTANOR.AutoUpdate.Core.AutoUpdateService;

namespace TELTANOR.Tests.AutoUpdate
{
    /// <summary>
    /// Starts the update server stand-in with two products and an app domain whose configuration
    /// declares the autoUpdate section as a program that ships both update clients would.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        /// <summary>
        /// These ids match the two product entries in data.json that carry an
        /// applicationComponentId.
        /// </summary>
        public const string ComponentId = "6f1c4a52-3b7e-4d0a-9a35-0c2b8e5d7a11";
        public const string TamperedComponentId = "0d9e2f61-8c4b-4a7e-b3d2-5f6a7c8e9b10";
        private readonly Process server;

        public UpdateServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder containing "stubs" is found. Trimming
            // a trailing '/' makes GetDirectoryName return the parent rather than the same folder.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The "N" format gives 32 hex digits without dashes, so every fixture gets its own
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var bytes = new byte[150000];
            // The fixed seed yields the same bytes on every run, and 150000 is the file size the
            // tests expect from the server.
            new Random(6).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(Folder, "Setup.msi"), bytes);
            // Tampered.msi starts identical to Setup.msi; one test appends text to it after the
            // version check so its hash no longer matches.
            File.WriteAllBytes(Path.Combine(Folder, "Tampered.msi"), bytes);
            // Array order matters: the download URLs asserted later use each product's index,
            // /downloads/0/ for "Update Test" and /downloads/2/ for "Old Product".
            File.WriteAllText(Path.Combine(Folder, "data.json"), "{\"products\": ["
                + $"{{\"productName\": \"Update Test\", \"applicationComponentId\": \"{ComponentId}\", \"latestVersion\": \"9.0.0.0\", \"file\": \"Setup.msi\"}},"
                + $"{{\"applicationComponentId\": \"{TamperedComponentId}\", \"latestVersion\": \"9.0.0.0\", \"file\": \"Tampered.msi\"}},"
                + "{\"productName\": \"Old Product\", \"latestVersion\": \"0.5.0.0\", \"file\": \"Setup.msi\"}]}");
            // Redirecting standard output requires UseShellExecute to be false.
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "update_server.py")}\" \"{Path.Combine(Folder, "data.json")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the server prints its first line, "listening on <base>".
            // Stripping the prefix and appending the API path gives the lookup URL.
            Url = server.StandardOutput.ReadLine().Replace("listening on ", "") + "/api/v2/AutoUpdate/LatestVersion";

            // The stand-in installer is found on PATH and writes its log here.
            MsiexecLog = Path.Combine(Folder, "msiexec.log");
            // ':' is the Unix PATH separator, and prepending the folder makes its msiexec win over
            // any other on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The installer started later inherits this variable from the test process.
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", MsiexecLog);

            string config = Path.Combine(Folder, "test.config");
            // installerArguments "/qb" is what the components client's installer log is expected
            // to contain.
            File.WriteAllText(config, "<configuration><configSections><section name=\"autoUpdate\" type=\"TELTANOR.Components.AutoUpdate.AutoUpdateConfiguration, TELTANOR.Components.AutoUpdate\"/></configSections>"
                + $"<autoUpdate url=\"{Url}\" applicationComponentId=\"{ComponentId}\" installerArguments=\"/qb\"/></configuration>");
            // The configuration file only applies to a new app domain. This is why the runner
            // lives in its own domain rather than in the test domain.
            var domain = AppDomain.CreateDomain("autoUpdate", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // UpdateRunner derives from MarshalByRefObject, so this is a proxy and every call runs
            // inside the new domain.
            Runner = (UpdateRunner)domain.CreateInstanceAndUnwrap(typeof(UpdateRunner).Assembly.FullName, typeof(UpdateRunner).FullName);
        }

        public string Folder { get; }
        public string Url { get; }
        public string MsiexecLog { get; }
        public UpdateRunner Runner { get; }

        /// <summary>
        /// Lowercase hex without dashes, the format the tests compare with the server's and
        /// installer's hashes.
        /// </summary>
        public static string Sha1(string path)
        {
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Stops the server. The app domain is left loaded: under Mono, an app domain created after it was unloaded
        /// crashes the process when it uses the same update client.
        /// </summary>
        public void Dispose()
        {
            // WaitForExit after Kill ensures the server has ended before Dispose returns.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Runs the update clients in the fixture's app domain; failures come back as "error: message".
    /// </summary>
    public class UpdateRunner : MarshalByRefObject
    {
        /// <summary>
        /// Set by GetLatestVersion and reused by DownloadUpdate and LaunchInstaller, which
        /// therefore must follow it.
        /// </summary>
        private IAutoUpdateClient client;

        private static string Try(Func<string> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                // Task.Result and Wait wrap failures in AggregateException. The inner exception is
                // reported instead, e.g. "error: AutoUpdateException: Integrity verification of
                // the downloaded file failed.".
                var inner = ex is AggregateException ? ex.InnerException : ex;
                return $"error: {inner.GetType().Name}: {inner.Message}";
            }
        }

        public string GetLatestVersion(string url, string componentId)
        {
            // Both settings are written before the client is created, so each call works against
            // the given server and component.
            AutoUpdateConfiguration.Current.Url = url;
            AutoUpdateConfiguration.Current.ApplicationComponentId = new Guid(componentId);
            client = AutoUpdateClientFactory.CreateAutoUpdateClient();
            return Try(() =>
            {
                var response = client.GetLatestVersion().Result;
                return $"{response.LatestVersion} {response.IsUpdateAvailable} {response.FileSizeBytes} {response.Sha1Hash}";
            });
        }

        /// <summary>
        /// Returns the downloaded file's path once the 100% progress has been posted.
        /// </summary>
        public string DownloadUpdate()
        {
            var done = new ManualResetEventSlim();
            // Subscribed before the download starts so the 100% report cannot be missed. Each call
            // adds another handler to the same client.
            client.DownloadProgressChanged += (s, e) => { if (e.ProgressPercentage == 100) done.Set(); };
            return Try(() =>
            {
                client.DownloadUpdate().Wait();
                // After the download task finishes, the 100% progress event gets up to 5 seconds;
                // otherwise "no progress" is returned instead of the path.
                return done.Wait(5000) ? client.TemporaryFile.Path : "no progress";
            });
        }

        public string LaunchInstaller()
        {
            return Try(() =>
            {
                client.LaunchInstaller(false);
                return "started";
            });
        }

        /// <summary>
        /// The About dialog's update form: Install downloads, verifies and starts the installer,
        /// then the form closes with OK.
        /// </summary>
        public string InstallFromUpdateForm(string url, string productName)
        {
            AutoUpdateConfiguration.Current.Url = url;
            using (var form = new UpdateAvailableForm { UpdateDetails = CoreService.GetUpdateDetails(productName, Platform.x64) })
            {
                form.Show();
                ((System.Windows.Forms.IButtonControl)form.AcceptButton).PerformClick();
                // Pumps messages for up to 100 × 50 ms, about 5 seconds, so the form's download
                // and launch can finish and close it. The result is whatever DialogResult holds at
                // that point.
                for (int i = 0; i < 100 && form.Visible; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(50);
                }
                return form.DialogResult.ToString();
            }
        }

        public string CoreGetUpdateDetails(string url, string productName)
        {
            AutoUpdateConfiguration.Current.Url = url;
            return Try(() =>
            {
                var details = CoreService.GetUpdateDetails(productName, Platform.x64);
                // A null result means the product name was not found; only the update-required
                // flag is then reported.
                return details == null
                    ? $"none {CoreService.IsUpdateRequired(productName)}"
                    : $"{details.LatestVersion} {details.DownloadUrl} {details.FileSizeBytes} {details.Sha1Hash} {CoreService.IsUpdateRequired(productName)}";
            });
        }
    }

    public class AutoUpdateTests : IClassFixture<UpdateServerFixture>
    {
        /// <summary>
        /// A loopback port the tests never listen on, so both clients fail to connect.
        /// </summary>
        private const string DownUrl = "http://127.0.0.1:9/api/v2/AutoUpdate/LatestVersion";
        private readonly UpdateServerFixture server;

        public AutoUpdateTests(UpdateServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ComponentsClientChecksDownloadsVerifiesAndStartsTheInstaller()
        {
            // Deleting the log first ensures the wait below only sees the log from this run's
            // installer.
            File.Delete(server.MsiexecLog);
            string hash = UpdateServerFixture.Sha1(Path.Combine(server.Folder, "Setup.msi"));
            Assert.Equal($"9.0.0.0 True 150000 {hash}", server.Runner.GetLatestVersion(server.Url, UpdateServerFixture.ComponentId));

            string path = server.Runner.DownloadUpdate();
            Assert.EndsWith(".msi", path);
            Assert.Equal(hash, UpdateServerFixture.Sha1(path));

            Assert.Equal("started", server.Runner.LaunchInstaller());
            // The installer runs in its own process, so the log is polled for up to 50 × 100 ms.
            for (int i = 0; i < 50 && !File.Exists(server.MsiexecLog); i++) Thread.Sleep(100);
            // The log shows the downloaded path, the configured "/qb" and the advertised hash all
            // reached the installer.
            Assert.Equal($"/i {path} /qb sha1={hash}", File.ReadAllText(server.MsiexecLog).Trim());
            File.Delete(path);
        }

        [Fact]
        public void ComponentsClientRefusesAFileThatDoesNotMatchItsHash()
        {
            server.Runner.GetLatestVersion(server.Url, UpdateServerFixture.TamperedComponentId);
            // Appended after the version check, so the downloaded bytes no longer match the hash
            // the server gave.
            File.AppendAllText(Path.Combine(server.Folder, "Tampered.msi"), "changed after the check");
            var before = Directory.GetFiles(Path.GetTempPath(), "*.msi");
            Assert.Equal("error: AutoUpdateException: Integrity verification of the downloaded file failed.", server.Runner.DownloadUpdate());
            // An unchanged listing of temp MSI files shows the rejected download left no file
            // behind.
            Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "*.msi"));
        }

        [Fact]
        public void CoreAsksTheSameServiceByProductName()
        {
            string hash = UpdateServerFixture.Sha1(Path.Combine(server.Folder, "Setup.msi"));
            string downloadUrl = server.Url.Replace("/api/v2/AutoUpdate/LatestVersion", "/downloads/0/Setup.msi");
            Assert.Equal($"9.0.0.0 {downloadUrl} 150000 {hash} True", server.Runner.CoreGetUpdateDetails(server.Url, "Update Test"));
            Assert.Equal($"0.5.0.0 {downloadUrl.Replace("/0/", "/2/")} 150000 {hash} False", server.Runner.CoreGetUpdateDetails(server.Url, "Old Product"));
            Assert.Equal("none False", server.Runner.CoreGetUpdateDetails(server.Url, "Unknown Product"));
        }

        [Fact]
        public void UpdateFormDownloadsVerifiesAndStartsTheInstaller()
        {
            File.Delete(server.MsiexecLog);
            // On the one thread that shows the tests' windows.
            string result = null;
            // Ui.Run runs the call on the UI thread, and the call then crosses into the runner's
            // domain.
            Ui.Run(() => result = server.Runner.InstallFromUpdateForm(server.Url, "Update Test"));
            Assert.Equal("OK", result);
            string hash = UpdateServerFixture.Sha1(Path.Combine(server.Folder, "Setup.msi"));
            for (int i = 0; i < 50 && !File.Exists(server.MsiexecLog); i++) Thread.Sleep(100);
            // The temporary file name is not known here, so it is taken from the second
            // space-separated token of the log.
            string path = File.ReadAllText(server.MsiexecLog).Split(' ')[1];
            // Unlike the components client, the form's launch carries no "/qb".
            Assert.Equal($"/i {path} sha1={hash}", File.ReadAllText(server.MsiexecLog).Trim());
            File.Delete(path);
        }

        [Fact]
        public void BothClientsReportAServerThatIsDown()
        {
            Assert.StartsWith("error: AutoUpdateException: Unable to connect to the AutoUpdate service.", server.Runner.GetLatestVersion(DownUrl, UpdateServerFixture.ComponentId));
            // The two clients word the same connection failure differently.
            Assert.StartsWith("error: AutoUpdateException: Unable to connect to the update service.", server.Runner.CoreGetUpdateDetails(DownUrl, "Update Test"));
        }
    }
}
