/*
 * Holds text-file logging settings mapped to the XML attributes enabled, folderPath and
 * loggingLevel. A missing level attribute leaves Info in place, and a missing enabled attribute
 * leaves false.
 */
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public class TextFileLoggingSection
    {
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        [XmlAttribute("folderPath")]
        public string FolderPath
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
