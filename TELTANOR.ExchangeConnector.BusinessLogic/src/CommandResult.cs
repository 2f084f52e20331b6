/*
 * Holds a command's outcome: a success flag and response text, which only this assembly can
 * construct.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class CommandResult
    {
        internal CommandResult( bool success , string response )
        {
            Success = success ;
            Response = response ;
        }

        public bool Success { get ; private set ; }

        public string Response { get ; private set ; }
    }
}
