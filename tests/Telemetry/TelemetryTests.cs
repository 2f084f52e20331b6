/*
 * Sends a crash report through the telemetry service to a local Python sink and checks both the
 * report text and what the sink wrote to disk. The test starts the sink, reads its address from
 * the first output line, writes a configuration file naming that URL, and creates an app domain
 * that uses that file. The reporter runs inside that domain, raises a wrapped exception, submits
 * it with an attachment and returns the report text. The sink is then killed, and a later submit
 * must still return without throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using TELTANOR.Components.Telemetry;
using Xunit;

namespace TELTANOR.Tests.Telemetry
{
    public class TelemetryTests
    {
        /// <summary>
        /// Runs in an app domain whose configuration file points the telemetry section at the sink.
        /// </summary>
        public class Reporter : MarshalByRefObject
        {
            public string SubmitCrash(byte[] screenshot)
            {
                try
                {
                    try
                    {
                        // Reading under a directory that does not exist throws
                        // DirectoryNotFoundException, an IOException, which becomes the inner
                        // exception of the wrapper.
                        File.ReadAllText("/nonexistent/settings.xml");
                    }
                    catch (IOException ex)
                    {
                        throw new InvalidOperationException("Loading the settings failed.", ex);
                    }
                }
                catch (Exception ex)
                {
                    var report = new TelemetryReport(TelemetryReportSeverity.Critical, true, ex, false)
                    {
                        Attachments = new[] { new TelemetryAttachment { ContentType = "image/png", FileName = "Screenshot.png", Data = screenshot } }
                    };
                    // Submitted from inside the catch, as an application's error handler does it.
                    TelemetryService.Current.Submit(report);
                    return report.ToString();
                }
                // Reached only if reading the file succeeded.
                return null;
            }
        }

        [Fact]
        public void CrashReportReachesTheSinkNamedInTheConfiguration()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory to the first ancestor holding a stubs folder.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string outDir = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid().ToString("N"));
            var sink = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "telemetry_sink.py")}\" \"{outDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            AppDomain domain = null;
            try
            {
                // The sink's first line is "listening on " followed by its base address; this read
                // blocks until that line arrives.
                string url = sink.StandardOutput.ReadLine().Replace("listening on ", "") + "/api/v2/Telemetry/";
                string config = Path.Combine(outDir, "test.config");
                File.WriteAllText(config, "<configuration><configSections><section name=\"telemetry\" type=\"TELTANOR.Components.Telemetry.Configuration.TelemetrySection, TELTANOR.Components.Telemetry\"/></configSections>"
                    + $"<telemetry url=\"{url}\"/></configuration>");
                // The same base directory lets the domain load the test assembly, while its own
                // configuration file supplies the telemetry section just written.
                domain = AppDomain.CreateDomain("telemetry", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                var reporter = (Reporter)domain.CreateInstanceAndUnwrap(typeof(Reporter).Assembly.FullName, typeof(Reporter).FullName);

                byte[] screenshot = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
                string text = reporter.SubmitCrash(screenshot);

                Assert.Contains("Severity: Critical", text);
                Assert.Contains("System.InvalidOperationException: Loading the settings failed.", text);
                Assert.Contains("---> System.IO.DirectoryNotFoundException", text);
                // The sink numbers reports from 1, so the first submission lands in report-1.json
                // and its attachment in the report-1 folder.
                var received = JObject.Parse(File.ReadAllText(Path.Combine(outDir, "report-1.json")));
                Assert.Equal("Critical", (string)received["severity"]);
                Assert.Equal("System.InvalidOperationException", (string)received["exceptionType"]);
                Assert.Contains("DirectoryNotFoundException", (string)received["exceptionText"]);
                Assert.Equal(screenshot, File.ReadAllBytes(Path.Combine(outDir, "report-1", "Screenshot.png")));

                // A sink that is gone loses the report, but the error handler that submits it goes on.
                sink.Kill();
                sink.WaitForExit();
                reporter.SubmitCrash(screenshot);
            }
            finally
            {
                if (domain != null)
                    AppDomain.Unload(domain);
                if (!sink.HasExited)
                    sink.Kill();
                Directory.Delete(outDir, true);
            }
        }
    }
}
