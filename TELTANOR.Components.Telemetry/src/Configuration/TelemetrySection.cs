using System.Configuration;

namespace TELTANOR.Components.Telemetry.Configuration
{
    /// <summary>
    /// The "telemetry" section of the program's configuration file:
    /// &lt;telemetry url="http://..." collectMinidump="true" /&gt;, declared as
    /// &lt;section name="telemetry" type="TELTANOR.Components.Telemetry.Configuration.TelemetrySection, TELTANOR.Components.Telemetry" /&gt;.
    /// </summary>
    public class TelemetrySection : ConfigurationSection
    {
        private static TelemetrySection current;

        /// <summary>
        /// Gets the program's section, or one with the defaults when the file has none.
        /// </summary>
        public static TelemetrySection Current
        {
            get
            {
                if (current == null)
                    current = ConfigurationManager.GetSection("telemetry") as TelemetrySection ?? new TelemetrySection();
                return current;
            }
        }

        /// <summary>
        /// Gets or sets the address the reports are posted to.
        /// </summary>
        [ConfigurationProperty("url", IsRequired = false)]
        public string Url
        {
            get { return (string)this["url"]; }
            set { this["url"] = value; }
        }

        /// <summary>
        /// Gets or sets whether a minidump of the process is sent with crash reports.
        /// </summary>
        [ConfigurationProperty("collectMinidump", IsRequired = false, DefaultValue = false)]
        public bool CollectMinidump
        {
            get { return (bool)this["collectMinidump"]; }
            set { this["collectMinidump"] = value; }
        }
    }
}
