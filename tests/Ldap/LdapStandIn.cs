using System;
using System.Diagnostics;
using System.IO;

namespace TELTANOR.Tests.Ldap
{
    /// <summary>
    /// Starts the slapd stand-in (stubs/ldap/start.sh) once per test process on 127.0.0.1:<see cref="Port"/> and
    /// points Mono's serverless directory binding (which <c>new ActiveDirectory()</c> uses) at it. A slapd this process
    /// started stops when the process ends. Call <see cref="Ensure"/> before directory work.
    /// </summary>
    public static class LdapStandIn
    {
        public const int Port = 3890;

        private static readonly Lazy<bool> started = new Lazy<bool>(Start);

        public static void Ensure() => _ = started.Value;

        private static bool Start()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "ldap", "start.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new FileNotFoundException("stubs/ldap/start.sh");
            }

            var start = new ProcessStartInfo("bash", $"\"{Path.Combine(dir, "stubs", "ldap", "start.sh")}\" {Port} /tmp/teltanor-slapd-{Port} {Process.GetCurrentProcess().Id}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("stubs/ldap/start.sh failed: " + error);
                }
            }

            // Mono's own settings for a path without a host (also read from the mainsoft.directoryservices/settings
            // config section: servername, port).
            AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapHost", "127.0.0.1");
            AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapPort", Port.ToString());
            return true;
        }
    }
}
