/*
 * Download settings: polling interval and outbound connection limit, both 10 by default, plus the
 * mailbox list and download hours.
 */
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class DownloadSection
	{
		[XmlAttribute("interval")]
		public int Interval { get; set; } = 10;
		[XmlAttribute("maxConnections")]
		public int MaximumOutboundConnections { get; set; } = 10;

		/// <summary>
		/// Both collections are get-only, so the XML serializer fills them in place.
		/// </summary>
		[XmlArray("mailboxes"), XmlArrayItem("mailbox")]
		public Pop3MailboxCollection Mailboxes { get; } = new Pop3MailboxCollection();
		[XmlArray("hours"), XmlArrayItem("hour")]
		public DownloadHourCollection Hours { get; } = new DownloadHourCollection();
	}
}
