/*
 * Result of a queue-message SMTP command that can tell whether the server's reply marks the
 * message as rejected by spam filtering.
 */
using   TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic {
    public class QueueMessageCommandResult : CommandResult {
        public QueueMessageCommandResult( bool success, string response ) : base( success, response ) {
        }

        public bool IsMessageRejectedAsSpam {
            get {
                // This is a prefix test against each configured code, so a code such as "550"
                // matches a response beginning "550 5.7.1". An empty code list always gives false.
                foreach ( string code in AppSettings.Current.DeliveryFailures.RejectedMessages.SmtpResponseCodes ) {
                    if ( Response.StartsWith( code ) ) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
