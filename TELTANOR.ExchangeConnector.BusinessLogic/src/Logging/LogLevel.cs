/*
 * Orders log severities from Critical (0) up to Debug (5); only Verbose carries a display
 * description.
 */
using System.ComponentModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
    public enum LogLevel : int
    {
        Critical,
        Error,
        Warning,
        Info,

        [Description("All POP3/SMTP Commands")]
        Verbose,
        Debug
    }
}
