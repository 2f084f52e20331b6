/*
 * Lists three failure-method options whose XML serialized forms are smtp, folder and pop3Login.
 */
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public enum FailureMethod : int
    {
        [XmlEnum(Name = "smtp")]
        Smtp,

        [XmlEnum(Name = "folder")]
        Folder,

        [XmlEnum(Name = "pop3Login")]
        Pop3Login
    }
}
