/*
 * Holds SQL logging settings mapped to the XML attributes enabled, connectionString and
 * loggingLevel. When the level attribute is absent it stays Info, and enabled stays false.
 */
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public class SqlLoggingSection
    {
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        [XmlAttribute("connectionString")]
        public string ConnectionString
        {
            get;
            set;
        }

        [XmlAttribute("loggingLevel")]
        public LogLevel LogLevel
        {
            get;
            set;
        } = LogLevel.Info;
    }
}
