/*
 * Factory that the transport calls to get agents; each call builds a new agent, and all agents
 * share the static message cache.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{

	public class OutOfOfficeRoutingAgentFactory : RoutingAgentFactory
	{

		public override RoutingAgent CreateAgent(SmtpServer server)
		{
			OutOfOfficeRoutingAgent agent = new OutOfOfficeRoutingAgent();

			Tracing.TraceInformation("Created OOF agent in factory.");

			return agent;
		}

	}

}
