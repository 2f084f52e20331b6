/*
 * Holds the names of the custom message headers that the routing agent adds.
 */
namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
	internal static class ExchangeProperties
	{

		public const string ForceFromAddressPropertyName = "X-TELTANOR-ForceFromAddress";
		public const string ForceReplyToAddressPropertyName = "X-TELTANOR-ForceReplyRecipients";

	}

}
