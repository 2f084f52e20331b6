namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// The result of a connection test to a POP3 server.
    /// </summary>
    public class Pop3ConnectionTestResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pop3ConnectionTestResult"/> class.
        /// </summary>
        /// <param name="success">
        /// A value indicating whether the connection test was successful.
        /// </param>
        /// <param name="message">
        /// A message describing the result of the connection test.
        /// </param>
        /// <param name="isLoginError">
        /// A value indicating whether the POP3 connection test failed due to an error
        /// in the configuration for connecting to the POP3 server.
        /// </param>
        public Pop3ConnectionTestResult(bool success, string message, bool isLoginError)
        {
            // Holds the outcome of a POP3 test; IsLoginError separates configuration faults from
            // connection faults.
            this.Success = success;
            this.Message = message;
            this.IsLoginError = isLoginError;
        }

        /// <summary>
        /// Gets a value indicating whether the connection test was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets a message describing the result of the connection test.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets a value indicating whether the POP3 connection test failed due to an error
        /// in the configuration for connecting to the POP3 server.
        /// </summary>
        public bool IsLoginError { get; }
    }

    /// <summary>
    /// The result of a connection test to an SMTP server.
    /// </summary>
    public class SmtpConnectionTestResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionTestResult"/> class.
        /// </summary>
        /// <param name="success">
        /// A value indicating whether the connection test was successful.
        /// </param>
        /// <param name="message">
        /// A message describing the result of the connection test.
        /// </param>
        /// <param name="isRelayError">
        /// A value indicating whether the SMTP connection test failed due to an error
        /// in the configuration for connecting to the SMTP server.
        /// </param>
        public SmtpConnectionTestResult(bool success, string message, bool isRelayError)
        {
            // IsRelayError is true only when the server answered but refused MAIL FROM or RCPT TO.
            this.Success = success;
            this.Message = message;
            this.IsRelayError = isRelayError;
        }

        /// <summary>
        /// Gets a value indicating whether the connection test was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets a message describing the result of the connection test.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets a value indicating whether the SMTP connection test failed due to an error
        /// in the configuration for connecting to the SMTP server.
        /// </summary>
        public bool IsRelayError { get; }
    }
}
