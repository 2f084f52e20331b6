/*
 * Outcome of sender checks: whether the sender was valid and accepted, plus failure texts in a
 * fixed list starting empty.
 */
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MessageSenderDeliveryResult
    {
        public bool HasValidSender { get; set; }
        public bool SenderAccepted { get; set; }
        public Collection<string> SenderFailures { get; } = new Collection<string>();
    }
}
