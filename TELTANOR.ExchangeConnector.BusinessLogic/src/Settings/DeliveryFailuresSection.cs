/*
 * Settings for failed deliveries: whether to email the administrator and include message data, and
 * a nested rejectedMessages element.
 */
using System.Xml.Serialization;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public class DeliveryFailuresSection
    {
        [XmlAttribute("emailAdministrator")]
        public bool EmailAdministrator { get; set; }
        [XmlAttribute("includeMessageData")]
        public bool IncludeMessageData { get; set; } = true;

        /// <summary>
        /// Created on construction, so a new instance has this section even without the element in
        /// XML.
        /// </summary>
        [XmlElement("rejectedMessages")]
        public RejectedMessagesSection RejectedMessages { get; set; } = new RejectedMessagesSection();
    }
}
