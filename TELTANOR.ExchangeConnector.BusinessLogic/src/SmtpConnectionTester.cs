namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    using System;
    using System.ComponentModel;
    using System.Net.Mail;
    using System.Security.Authentication;
    using System.Threading;
    using System.Threading.Tasks;

    using TELTANOR.Components.Exchange.Ldap;
    using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

    /// <summary>
    /// Tests a connection to an SMTP server.
    /// </summary>
    public class SmtpConnectionTester
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionTester"/> class.
        /// </summary>
        /// <param name="server">
        /// The server that this <see cref="SmtpConnectionTester"/> will test the connection to.
        /// </param>
        /// <param name="port">
        /// The network port to connect to. 
        /// </param>
        /// <param name="useSsl">
        /// A value indicating whether to enable Secure Sockets Layer (SSL) for the connection.
        /// </param>
        /// <param name="ignoreSslTrust">
        /// A value indicting whether to ignore trust for the SSL certificate on the server.
        /// </param>
        /// <param name="administratorEmailAddress">
        /// The e-mail address to use for the administrator account on the SMTP server.
        /// </param>
        public SmtpConnectionTester(string server, int port, bool useSsl, bool ignoreSslTrust, string administratorEmailAddress)
        {
            this.Server = server;
            this.Port = port;
            this.UseSsl = useSsl;
            this.IgnoreSslTrust = ignoreSslTrust;
            this.AdministratorEmailAddress = administratorEmailAddress;
        }

        /// <summary>
        /// Gets the server to test the connection to.
        /// </summary>
        public string Server { get; }

        /// <summary>
        /// Gets the network port to connect to.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets a value indicating whether to enable Secure Sockets Layer (SSL) for the connection.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if SSL is enabled; otherwise, <see langword="false"/>.
        /// </value>
        public bool UseSsl { get; }

        /// <summary>
        /// Gets a value indicating whether to ignore trust for the SSL certificate on the server.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if trust is ignored for the SSL certificate on the server; otherwise, <see langword="false"/>.
        /// </value>
        public bool IgnoreSslTrust { get; }

        /// <summary>
        /// Gets the e-mail address to use for the administrator account on the SMTP server.
        /// </summary>
        public string AdministratorEmailAddress { get; }

        /// <summary>
        /// An event raised when progress is made during the test.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raises the <see cref="ProgressChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// Contains the event data.
        /// </param>
        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            this.ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Tests the connection to the SMTP server asynchronously.
        /// </summary>
        /// <returns>
        /// The result of the connection test.
        /// </returns>
        public async Task<SmtpConnectionTestResult> TestConnectionAsync()
        {
            // Runs the blocking socket test on a thread-pool thread so the caller's thread, such
            // as a UI, is not held up; progress events are raised on that worker thread.
            var result = await Task.Run(this.TestConnection).ConfigureAwait(false);
            return result;
        }

        #region Private Members

        /// <summary>
        /// Tests the connection to the SMTP server.
        /// </summary>
        /// <returns>
        /// The result of the connection test.
        /// </returns>
        private SmtpConnectionTestResult TestConnection()
        {
            // A 30-second timeout is used for the test, in place of DefaultSmtpTimeout.
            using (var connection = new SmtpConnection(this.Server, this.Port, this.UseSsl, this.IgnoreSslTrust, 30))
            {
                try
                {
                    this.OnProgressChanged(new ProgressChangedEventArgs(1, "Connecting to SMTP Server..."));
                    connection.Open(CancellationToken.None);

                    this.OnProgressChanged(new ProgressChangedEventArgs(25, "Connected to the SMTP Server, testing relay configuration (MAIL FROM command)..."));
                    // A fixed test sender is used; only MAIL FROM and RCPT TO are tried, so no
                    // message is ever sent.
                    var fromResult = connection.SetFromAddress("info@mailtest.example", CancellationToken.None);
                    if (fromResult.Success)
                    {
                        this.OnProgressChanged(new ProgressChangedEventArgs(50, "Connected to the SMTP Server, testing relay configuration (RCPT TO command)..."));

                        string toAddress;
                        if (!string.IsNullOrEmpty(this.AdministratorEmailAddress))
                        {
                            toAddress = this.AdministratorEmailAddress;
                        }
                        else
                        {
                            // When no administrator address is set, postmaster at the local DNS
                            // domain is used, since RFC 5321 requires every domain to accept mail
                            // for postmaster.
                            toAddress = "postmaster@" + ActiveDirectory.DnsDomainName;
                        }

                        var toResult = connection.SetToAddress(toAddress, CancellationToken.None);
                        if (toResult.Success)
                        {
                            this.OnProgressChanged(new ProgressChangedEventArgs(100, "Successfully connected to the SMTP Server."));
                            return new SmtpConnectionTestResult(true, "Successfully connected to the SMTP Server.", false);
                        }
                        else
                        {
                            var message = "SMTP Connection test failed. Response to RCPT TO Command: " + toResult.Response;
                            // Refusal of MAIL FROM or RCPT TO means the connection worked but
                            // relaying is not allowed, so these results are marked as relay
                            // errors.
                            return new SmtpConnectionTestResult(false, message, true);
                        }
                    }
                    else
                    {
                        var message = "SMTP Connection test failed. Response to MAIL FROM Command: " + fromResult.Response;
                        return new SmtpConnectionTestResult(false, message, true);
                    }
                }
                catch (SmtpException exception)
                {
                    var message = "Unable to connect to the specified Exchange Server." + Environment.NewLine + "Details: " + exception.Message;
                    // Connection and TLS failures are not relay errors; isRelayError false lets
                    // callers tell the two apart.
                    return new SmtpConnectionTestResult(false, message, false);
                }
                catch (AuthenticationException exception)
                {
                    var message = "Unable to connect to the specified Exchange Server." + Environment.NewLine + "Details: " + exception.Message;
                    return new SmtpConnectionTestResult(false, message, false);
                }
                finally
                {
                    // Close runs before Dispose from the using block, so QUIT is attempted
                    // whenever the stream is still open, even after a failed test.
                    connection.Close(false, CancellationToken.None);
                }
            }
        }

        #endregion
    }
}
