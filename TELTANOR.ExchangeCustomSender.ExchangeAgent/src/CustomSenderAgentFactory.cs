/*
 * Exchange calls CreateAgent to get routing agents. Each call builds a new CustomSenderAgent,
 * which reruns licence initialisation, and the server argument is not used.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    public class CustomSenderAgentFactory : RoutingAgentFactory
    {
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            RoutingAgent routingAgent = new CustomSenderAgent();

            Tracing.TraceInformation("Created custom sender agent in factory.");

            return routingAgent;
        }
    }
}
