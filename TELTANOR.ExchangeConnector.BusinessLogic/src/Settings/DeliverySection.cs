/*
 * Delivery settings read from XML: Exchange host and SMTP port (localhost and 25 by default), SSL
 * options, custom recipient headers and folder delivery.
 */
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class DeliverySection
	{
		[XmlAttribute("exchangeServer")]
		public string ExchangeServerName { get; set; } = "localhost";
		[XmlAttribute("smtpPort")]
		public int ExchangeSmtpPort { get; set; } = 25;
		[XmlAttribute("smtpSsl")]
		public bool ExchangeSmtpUseSsl { get; set; }
		[XmlAttribute("smtpIgnoreSslTrust")]
		public bool ExchangeSmtpIgnoreSslTrust { get; set; }

		/// <summary>
		/// Get-only, so the XML serializer adds header items to this existing collection.
		/// </summary>
		[XmlArray("customRecipientHeaders"), XmlArrayItem("header")]
		public CustomRecipientHeaderCollection CustomRecipientHeaders { get; } = new CustomRecipientHeaderCollection();

		[XmlElement("folderDelivery")]
		public FolderDeliverySection FolderDelivery { get; set; } = new FolderDeliverySection();
	}
}
