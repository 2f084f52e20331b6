/*
 * XML-bound rejected message settings: SMTP response codes listed as responseCode items, and
 * whether rejected messages are deleted, which is false by default.
 */
using System.Xml.Serialization;


namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class RejectedMessagesSection
	{
		[XmlArray("smtpResponseCodes")]
		[XmlArrayItem("responseCode")]
		public SmtpResponseCodeCollection SmtpResponseCodes { get; } = new SmtpResponseCodeCollection();

		[XmlAttribute("deleteRejectedMessages")]
		public bool DeleteRejectedMessages { get; set; }
	}
}
