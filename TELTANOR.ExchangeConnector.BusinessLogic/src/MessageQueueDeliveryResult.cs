/*
 * Outcome of queuing a message: whether it was queued or rejected, and why queuing failed.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class MessageQueueDeliveryResult
    {
        public bool MessageQueued { get; set; }
        public bool MessageRejected { get; set; }
        public string QueueFailureReason { get; set; }
    }
}
