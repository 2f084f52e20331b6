/*
 * XML-bound management console flags; both are true when their attributes are absent.
 */
using System.Xml.Serialization;


namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	public class ManagementConsoleSection
	{
		[XmlAttribute("showBalloon")]
		public bool ShowBalloon { get; set; } = true;

		[XmlAttribute("isFirstRun")]
		public bool IsFirstRun { get; set; } = true;
	}
}
