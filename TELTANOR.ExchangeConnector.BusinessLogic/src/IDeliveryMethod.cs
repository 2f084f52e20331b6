/*
 * Declares a single cancellable call that delivers a Pop3MailMessage and returns a bool.
 */
using System.Threading;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public interface IDeliveryMethod
    {
        bool DeliverMessage(Pop3MailMessage message, CancellationToken cancellationToken);
    }
}
