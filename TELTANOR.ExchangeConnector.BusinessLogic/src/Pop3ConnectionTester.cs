/*
 * Checks POP3 settings by opening a connection and logging in, and does nothing more. It reports
 * progress through ProgressChanged and returns a Pop3ConnectionTestResult. The settings are fixed
 * at construction. TestConnectionAsync runs the synchronous test on a thread-pool thread, so
 * ProgressChanged handlers run on that thread and not on the caller's.
 */
using System.Threading ;
using System.Threading.Tasks ;
using System.ComponentModel ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class Pop3ConnectionTester
    {
        public Pop3ConnectionTester( string mailbox , string password , string server , int serverPort , SslMode sslMode , bool ignoreSslTlsTrust , int timeout , bool disableAPop )
        {
            this.Mailbox = mailbox ;
            this.Password = password ;
            this.Server = server ;
            this.ServerPort = serverPort ;
            this.SslMode = sslMode ;
            this.IgnoreSslTlsTrust = ignoreSslTlsTrust ;
            this.Timeout = timeout ;
            this.DisableAPop = disableAPop ;
        }

        public string Mailbox { get ; }

        public string Password { get ; }

        public string Server { get ; }

        public int ServerPort { get ; }

        public SslMode SslMode { get ; }

        public bool IgnoreSslTlsTrust { get ; }

        public int Timeout { get ; }

        public bool DisableAPop { get ; }

        public event ProgressChangedEventHandler ProgressChanged ;

        protected virtual void OnProgressChanged( ProgressChangedEventArgs e )
        {
            ProgressChanged?.Invoke( this , e ) ;
        }

        /// <summary>
        /// If the token is cancelled before the work starts, Task.Run produces a cancelled task,
        /// and the await throws OperationCanceledException instead of returning a result.
        /// </summary>
        public async Task<Pop3ConnectionTestResult> TestConnectionAsync( CancellationToken cancellationToken )
        {
            var taskResult = await Task.Run( () => TestConnection( cancellationToken ) , cancellationToken ).ConfigureAwait( false ) ;
            return taskResult ;
        }

        private Pop3ConnectionTestResult TestConnection( CancellationToken cancellationToken )
        {
            Pop3ConnectionTestResult result ;

            // A cancellation seen here gives a failed result with no message, and no progress
            // event is raised.
            if ( cancellationToken.IsCancellationRequested )
            {
                result = new Pop3ConnectionTestResult( false , null , false ) ;
            }
            else
            {
                OnProgressChanged( new ProgressChangedEventArgs( 1 , "Connecting to the POP3 server..." ) ) ;
                // Progress is reported at 1 while connecting, 50 once the connection is open, and
                // 100 on every outcome handled here. The third result argument is true only when
                // the connection opened but Login returned false.
                using ( var pop3Connection = new Pop3Connection( Mailbox , Server , ServerPort , SslMode , IgnoreSslTlsTrust , Timeout , DisableAPop ) )
                {
                    /*
                     When we're testing the connection, we only need to connect to the server, and attempt to login with the provided credentials. 
                     We don't need to actually do anything else, like get the messages, etc.
                     */
                    try
                    {
                        pop3Connection.Open( cancellationToken ) ;
                        OnProgressChanged( new ProgressChangedEventArgs( 50 , "Logging in to the POP3 server..." ) ) ;
                        var success = pop3Connection.Login( Password , cancellationToken ) ;
                        if ( success )
                        {
                            OnProgressChanged( new ProgressChangedEventArgs( 100 , "Successfully logged into the POP3 server." ) ) ;
                            result = new Pop3ConnectionTestResult( true , "Successfully logged into the POP3 server." , false ) ;
                        }
                        else
                        {
                            const string message = "Successfully connected to the POP3 server, but could not log in. Check the Username and Password. If the error persists, refer to the Service Status & Alerts tab to see the details of the error." ;
                            OnProgressChanged( new ProgressChangedEventArgs( 100 , message ) ) ;
                            result = new Pop3ConnectionTestResult( false , message , true ) ;
                        }
                    }
                    catch ( Pop3Exception exception )
                    {
                        OnProgressChanged( new ProgressChangedEventArgs( 100 , exception.Message ) ) ;
                        result = new Pop3ConnectionTestResult( false , exception.Message , false ) ;
                    }
                    finally
                    {
                        // Runs whether Open and Login succeeded or not, and before the using block
                        // disposes the connection.
                        pop3Connection.Close( true , cancellationToken ) ;
                    }
                }
            }

            return result ;
        }
    }
}
