/*
 * XML-bound settings for folder delivery: an on/off switch and the target folder path.
 */
using System.Xml.Serialization;


namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class FolderDeliverySection
	{
		[XmlAttribute("enabled")]
		public bool Enabled
		{
			get; set;
		}

		[XmlAttribute("folderPath")]
		public string FolderPath
		{
			get; set;
		}
	}
}
