/*
 * Selects the TLS mode: Implicit 0, Explicit (STARTTLS) 1 or Disabled 2; only the first two carry
 * display descriptions.
 */
using System.ComponentModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public enum SslMode : int
    {
        [Description("Implicit (Immediate – Recommended)")]
        Implicit = 0,

        [Description("Explicit (STARTTLS)")]
        Explicit = 1,

        Disabled = 2
    }
}
