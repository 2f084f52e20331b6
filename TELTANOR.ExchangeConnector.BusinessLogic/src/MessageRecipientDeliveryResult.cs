/*
 * Outcome of recipient checks: any valid recipients, whether some or all were accepted, and
 * failure texts in a fixed list starting empty.
 */
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MessageRecipientDeliveryResult
    {
        public bool HasValidRecipients { get; set; }
        public bool AnyRecipientsAccepted { get; set; }
        public bool AllRecipientsAccepted { get; set; }
        public Collection<string> RecipientFailures { get; } = new Collection<string>();
    }
}
