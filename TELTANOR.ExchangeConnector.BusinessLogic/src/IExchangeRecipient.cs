/*
 * Describes a recipient as a read-only pair of name and email address.
 */
using System.Net.Mime;
using System.DirectoryServices;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public interface IExchangeRecipient
    {
        string Name { get; }
        string EmailAddress { get; }
    }
}
