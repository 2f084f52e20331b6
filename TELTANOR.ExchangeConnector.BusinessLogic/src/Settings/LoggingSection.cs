/*
 * XML-bound logging settings: fatal error report options plus nested text file, SQL Server and
 * event log sections. Each nested section is created by default, so a missing element still yields
 * an object, and event log logging defaults to Warning.
 */
using System.Xml.Serialization;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;


namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class EventLogLoggingSection
	{
		[XmlAttribute("loggingLevel")]
		public LogLevel LogLevel { get; set; } = LogLevel.Warning;
	}

	public class LoggingSection
	{
		[XmlAttribute("captureExtendedFatalErrorReports")]
		public bool CaptureExtendedFatalErrorReports { get; set; }

		[XmlElement("textFile")]
		public TextFileLoggingSection TextFileLogging { get; set; } = new TextFileLoggingSection();

		[XmlElement("sqlServer")]
		public SqlLoggingSection SqlLogging { get; set; } = new SqlLoggingSection();

		[XmlElement("eventLog")]
		public EventLogLoggingSection EventLogLogging { get; set; } = new EventLogLoggingSection();

		/// <summary>
		/// Stays true unless the attribute explicitly says false.
		/// </summary>
		[XmlAttribute("sendFatalErrorReports")]
		public bool SendFatalErrorReports { get; set; } = true;
	}
}
