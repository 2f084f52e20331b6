namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    using TELTANOR.Components;
    using TELTANOR.Components.Exchange.Ldap;
    using TELTANOR.Components.Text;
    using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
    using TELTANOR.ExchangeConnector.BusinessLogic.Properties;
    using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

    /// <summary>
    /// Manages a network connection to an SMTP server.
    /// </summary>
    public class SmtpConnection : IDisposable 
    {
        #region Public Members

        /// <summary>
        /// The default Read/Write Timeout (in seconds).
        /// </summary>
        public const int DefaultSmtpTimeout = 60;

        /// <summary>
        /// Gets a value indicating whether the connection is open.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the connection is open; otherwise, <see langword="false"/>.
        /// </value>
        public bool IsOpen
        {
            get
            {
                // Both checks are needed because the inner socket is null once the client has been
                // closed, and Connected only reflects the last I/O operation, so this can still be
                // true after the server has gone away.
                return this.client?.Client != null && this.client.Connected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether TLS is supported on the SMTP server.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if TLS is supported; otherwise, <see langword="false"/>.
        /// </value>
        public bool SupportsTls { get; private set; }

        /// <summary>
        /// Gets a value indicating whether Extended SMTP is supported on the SMTP server.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if Extended SMTP is supported; otherwise, <see langword="false"/>.
        /// </value>
        public bool SupportsExtendedSmtp { get; private set; }

        /// <summary>
        /// Opens the connection and performs initial setup.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        public void Open(CancellationToken cancellationToken)
        {
            try
            {
                // Resolve the server name or IP address
                this.client = new TcpClient(AddressFamily.InterNetwork)
                              {
                                  NoDelay = true
                              };
                // Connect blocks with the operating system's own connect timeout; the configured
                // timeout only applies to reads and writes, which is why it is set afterwards.
                this.client.Connect(this.server, this.port);
                // The timeout field is already in milliseconds (the constructor multiplies seconds
                // by 1000), matching what SendTimeout and ReceiveTimeout expect.
                this.client.SendTimeout = this.timeout;
                this.client.ReceiveTimeout = this.timeout;
                if (this.IsOpen)
                {
                    if (AppSettings.LingerOption)
                    {
                        // Dispose the connection socket immediately, rather than waiting (keeping connections open reduces performance).
                        // See:
                        // http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.lingeroption.aspx.
                        // http://msdn.microsoft.com/en-us/library/system.net.sockets.lingeroption
                        this.client.LingerState = new LingerOption(true, 0);
                    }


                    // The stream is kept as a plain Stream so that StartTls can later replace it
                    // with an SslStream; every read and write after that point goes through the
                    // encrypted stream.
                    this.networkStream = new NetworkStream(this.client.Client);
                    string responseMessage = null;
                    try
                    {
                        // The server speaks first in SMTP, so the greeting must be read before any
                        // command is sent or it would be taken as the reply to HELO/EHLO.
                        responseMessage = this.GetResponse(cancellationToken);
                    }
                    finally
                    {
                        // Logged in finally so the connection attempt is recorded even when
                        // reading the greeting throws; the response is null in that case.
                        Logger.LogSmtpCommand(this.server, "Opened connection", responseMessage, LogLevel.Verbose);
                    }

                    // Only a 220 greeting means the server is ready; any other code, or no reply
                    // at all, ends the open with an SmtpException.
                    if (responseMessage?.StartsWith("220") ?? false)
                    {
                        // Determine whether Extended SMTP (ESMTP) is supported.
                        this.SupportsExtendedSmtp = responseMessage.Contains("ESMTP", StringComparison.InvariantCultureIgnoreCase);

                        // HELO/EHLO must come before STARTTLS, and SendHello also detects STARTTLS
                        // support from the EHLO reply, which the failure message below relies on.
                        var heloResult = this.SendHello(cancellationToken);
                        if (heloResult.Success)
                        {
                            if (this.useSsl)
                            {
                                var startTlsResult = this.StartTls(cancellationToken);
                                if (startTlsResult.Success)
                                {
                                    // The TLS handshake discards the session state, so the
                                    // greeting is sent again over the encrypted stream before any
                                    // MAIL FROM.
                                    var tlsHeloResult = this.SendHello(cancellationToken);
                                    if (!tlsHeloResult.Success)
                                    {
                                        var message = "Unable to establish a TLS session with the SMTP server. The HELO/EHLO command in the TLS stream failed. ";
                                        if (tlsHeloResult.Response != null)
                                        {
                                            message += "EHLO/HELO response: " + tlsHeloResult.Response;
                                        }
                                        else
                                        {
                                            message += "No response was received to the HELO/EHLO command in the TLS stream.";
                                        }

                                        throw new SmtpException(message);
                                    }
                                }
                                else
                                {
                                    var message = "Unable to establish a TLS session with the SMTP server.";
                                    if (startTlsResult.Response != null)
                                    {
                                        message += Environment.NewLine + "STARTTLS Response: " + startTlsResult.Response;
                                    }
                                    else
                                    {
                                        message += " No response was returned by the SMTP server after the STARTTLS command.";
                                    }

                                    // SupportsTls is only set from an EHLO reply or a 220 to
                                    // STARTTLS, so it stays false when the server only supports
                                    // HELO.
                                    if (!this.SupportsTls)
                                    {
                                        message += " The SMTP server did not indicate that it supports SSL. Check that SSL is supported by the SMTP server or disable SSL.";
                                    }

                                    throw new SmtpException(message);
                                }
                            }
                        }
                        else
                        {
                            var message = "Unable to connect to the specified SMTP server. ";
                            if (heloResult.Response != null)
                            {
                                message += "HELO/EHLO response: " + heloResult.Response;
                            }
                            else
                            {
                                message += "No response was received to the HELO/EHLO command.";
                            }

                            throw new SmtpException(message);
                        }
                    }
                    else
                    {
                        if (responseMessage != null)
                        {
                            var message = "Unable to connect to the specified SMTP server." + Environment.NewLine + "Response: " + responseMessage;
                            throw new SmtpException(message);
                        }
                        else
                        {
                            throw new SmtpException("Unable to connect to the specified SMTP server. No response was returned by the SMTP server.");
                        }
                    }
                }
                else
                {
                    throw new SmtpException("Unable to connect to the specified SMTP server.");
                }
            }
            catch (ArgumentException exception)
            {
                // The specified server name is invalid.
                throw new SmtpException("The specified Exchange Server name is invalid.", exception);
            }
            catch (SocketException exception)
            {
                // The specified server name is invalid or a connection cannot be made.
                throw new SmtpException("Unable to connect to the specified SMTP server. " + exception.Message, exception);
            }
            catch (IOException exception)
            {
                // The specified server name is invalid or a connection cannot be made.
                throw new SmtpException("Unable to connect to the specified SMTP server. " + exception.Message, exception);
            }
            catch (AuthenticationException exception)
            {
                // SSL error.
                throw new SmtpException("Unable to establish a TLS session with the SMTP server. You may need to select Ignore Trust for SSL/TLS Certificates to be able to use a secure connection to this server.", exception);
            }
            catch (NotSupportedException exception)
            {
                // SSL error.
                throw new SmtpException("Unable to connect to the specified SMTP server. The SSL connection could not be established. " + exception.Message, exception);
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                // SSL error.
                throw new SmtpException("Unable to connect to the specified SMTP server. Check that the TLS/SSL algorithm used by the SMTP server is enabled in Windows. " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Sets from address.
        /// </summary>
        /// <param name="address">
        /// The e-mail message recipient.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of sending the command.
        /// </returns>
        public CommandResult SetFromAddress(string address, CancellationToken cancellationToken)
        {
            // A CR or LF would end the command early and let the rest of the address be read as a
            // separate SMTP command, so such addresses are refused without contacting the server.
            if (ContainsLineBreak(address))
            {
                return new CommandResult(false, "The address contains line break characters and was not sent to the SMTP server.");
            }

            string responseMessage = this.SendCommand("MAIL FROM:" + address, cancellationToken);
            // Only 250 counts as acceptance; a null response, which happens when cancellation is
            // already requested, counts as a rejection.
            var commandAccepted = (responseMessage?.StartsWith("250") ?? false);
            return new CommandResult(commandAccepted, responseMessage);
        }

        /// <summary>
        /// Sets to address.
        /// </summary>
        /// <param name="address">
        /// The e-mail message recipient.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of sending the command.
        /// </returns>
        public CommandResult SetToAddress(string address, CancellationToken cancellationToken)
        {
            if (ContainsLineBreak(address))
            {
                return new CommandResult(false, "The address contains line break characters and was not sent to the SMTP server.");
            }

            string responseMessage = this.SendCommand("RCPT TO:" + address, cancellationToken);
            // Only 250 is treated as acceptance, so a 251 (user not local, will forward) reply is
            // reported as a failure.
            var commandAccepted = (responseMessage != null && responseMessage.StartsWith("250"));
            return new CommandResult(commandAccepted, responseMessage);
        }

        /// <summary>
        /// Queues a message on the SMTP server.
        /// </summary>
        /// <param name="messageDataStream">
        /// The data for the message to be queued.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of queueing the message.
        /// </returns>
        public QueueMessageCommandResult QueueMessage(Stream messageDataStream, CancellationToken cancellationToken)
        {
            var responseMessage = this.SendCommand("DATA", cancellationToken);
            // The message body may only be sent after the server answers DATA with 354; otherwise
            // the DATA reply itself is returned as the failure.
            if (responseMessage?.StartsWith("354") ?? false)
            {
                using (var reader = new MessageStreamReader(messageDataStream))
                {
                    Logger.LogVerbose("Successfully opened temporary file " + reader.FileName + ".");
                    while (!reader.EndOfStream)
                    {
                        var buffer = new char[ReadBufferSize];
                        var count = reader.Read(buffer, 0, buffer.Length);
                        if (count > 0)
                        {
                            // The text is re-encoded with the reader's detected encoding so the
                            // bytes sent match the file's own encoding.
                            var dotBuffer = new string(buffer, 0, count);
                            var byteBuffer = reader.CurrentEncoding.GetBytes(dotBuffer);
                            this.networkStream.Write(byteBuffer, 0, byteBuffer.Length);
                        }
                    }

                    // End the message transmission.
                    var terminationBuffer = reader.CurrentEncoding.GetBytes(MessageDataTerminationSequence);
                    // CRLF.CRLF ends the data phase. It is written unconditionally, so a message
                    // that already ends in CRLF gets an empty line before the final dot.
                    this.networkStream.Write(terminationBuffer, 0, terminationBuffer.Length);
                    responseMessage = null;
                    try
                    {
                        responseMessage = this.GetResponse(cancellationToken);
                    }
                    catch (SocketException exception)
                    {
                        // Set so the finally block logs the error text in place of a server reply
                        // before the exception is wrapped.
                        responseMessage = exception.Message;
                        throw new SmtpException("An error occurred while communicating with the SMTP server: " + exception.Message + ".\r\nCommand: DATA.", exception);
                    }
                    catch (IOException exception)
                    {
                        responseMessage = exception.Message;
                        throw new SmtpException("An error occurred while communicating with the SMTP server: " + exception.Message + ".\r\nCommand: DATA.", exception);
                    }
                    finally
                    {
                        Logger.LogSmtpCommand(this.server, "Sending Message Data", responseMessage, LogLevel.Verbose);
                    }

                    var messageAccepted = (responseMessage?.StartsWith("250") ?? false);
                    return new QueueMessageCommandResult(messageAccepted, responseMessage);
                }
            }
            else
            {
                return new QueueMessageCommandResult(false, responseMessage);
            }
        }

        /// <summary>
        /// Closes the connection to the SMTP server.
        /// </summary>
        /// <param name="forceImmediate">
        /// A value indicating whether to force immediate closure of the connection.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        public void Close(bool forceImmediate, CancellationToken cancellationToken)
        {
            // QUIT is only sent on an orderly close; when cancelled or forced, the socket is
            // simply closed so that no further round trip can block.
            if (!cancellationToken.IsCancellationRequested && this.client != null && !forceImmediate)
            {
                // If forceImmediate is True, then we should simply close the socket connection 
                // to the SMTP server without sending the QUIT command.

                if (this.networkStream != null && this.networkStream.CanWrite && this.networkStream.CanRead && this.IsOpen)
                {
                    // Ignore any communication errors - these should be handled by the code that caused them.
                    try
                    {
                        // Errors from QUIT are swallowed because the connection is being torn down
                        // anyway and the original failure has already been reported.
                        this.SendCommand("QUIT", cancellationToken);
                    }
                    catch (SmtpException)
                    {
                    }
                    catch (SocketException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }

            if (this.client != null)
            {
                // Ignore any communication errors - these should be handled by the code that caused them.
                try
                {
                    this.client.Close();
                }
                catch (SocketException)
                {
                }
                catch (IOException)
                {
                }
                catch (InvalidOperationException)
                {
                }

                // Clearing the client makes IsOpen false and lets Close be called more than once;
                // Open creates a fresh TcpClient each time.
                this.client = null;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.client?.Dispose();
            this.networkStream?.Dispose();
        }

        #endregion

        #region Private Members

        private const int ReadBufferSize = 1024;
        private const string CrLfTerminationSequence = "\r\n";
        private const string MessageDataTerminationSequence = "\r\n.\r\n";

        private readonly string server;
        private readonly int port;
        private readonly bool useSsl;
        private readonly bool ignoreSslTrust;
        private readonly int timeout;

        private TcpClient client;
        private Stream networkStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnection"/> class.
        /// </summary>
        /// <param name="server">
        /// The server to connect to.
        /// </param>
        /// <param name="port">
        /// The network port on the specified server to connect to.
        /// </param>
        /// <param name="useSsl">
        /// A value indicating whether to enable Secure Sockets Layer (SSL) for the connection.
        /// </param>
        /// <param name="ignoreSslTrust">
        /// A value indicating whether to ignore trust for the SSL certificate on the server.
        /// </param>
        /// <param name="timeout">
        /// The timeout, in seconds.
        /// </param>
        public SmtpConnection(string server, int port, bool useSsl, bool ignoreSslTrust, int timeout)
        {
            this.server = server;
            this.port = port;
            this.useSsl = useSsl;
            this.ignoreSslTrust = ignoreSslTrust;
            // Converted from seconds to milliseconds once here. For example, the tester passes 30,
            // which becomes 30000 for the socket timeouts and the read loop.
            this.timeout = timeout * 1000;
        }

        /// <summary>
        /// Determines whether the specified value contains a carriage return or line feed.
        /// </summary>
        /// <param name="value">
        /// The value to check.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the value contains a line break; otherwise, <see langword="false"/>.
        /// </returns>
        private static bool ContainsLineBreak(string value)
        {
            // A null value counts as having no line break, so the null goes on to SendCommand.
            return value != null && value.IndexOfAny(new[] { '\r', '\n' }) >= 0;
        }

        /// <summary>
        /// Says hello to the SMTP server.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of sending the command.
        /// </returns>
        private CommandResult SendHello(CancellationToken cancellationToken)
        {
            // EHLO is only used when the greeting mentioned ESMTP; older servers may reject EHLO,
            // so plain HELO is used for them instead.
            if (this.SupportsExtendedSmtp)
            {
                // Send EHLO command.
                var command = "EHLO " + ActiveDirectory.DnsDomainName;
                var responseMessage = this.SendCommand(command, cancellationToken);
                var commandAccepted = (responseMessage != null && responseMessage.StartsWith("250"));
                // The check is skipped once TLS support is known, so the EHLO sent again after
                // STARTTLS, whose reply normally no longer lists STARTTLS, does not reset it to
                // false.
                if (commandAccepted && !this.SupportsTls)
                {
                    // Determine whether STARTTLS is supported by checking for the STARTTLS response to an EHLO command, if it hasn't already been detected.
                    this.SupportsTls = responseMessage.Contains("250-STARTTLS", StringComparison.InvariantCultureIgnoreCase);
                }

                return new CommandResult(commandAccepted, responseMessage);
            }
            else
            {
                // Send HELO command.
                var command = "HELO " + ActiveDirectory.DnsDomainName;
                var responseMessage = this.SendCommand(command, cancellationToken);
                var commandAccepted = (responseMessage != null && responseMessage.StartsWith("250"));
                return new CommandResult(commandAccepted, responseMessage);
            }
        }

        /// <summary>
        /// Starts Transport Layer Security (TLS) on the SMTP connection.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The result of sending the command.
        /// </returns>
        /// <remarks>
        /// Depending upon the configuration of the server that is being connected to, it may be necessary to
        /// issue a HELO/EHLO command again after issuing the STARTTLS command.
        /// </remarks>
        private CommandResult StartTls(CancellationToken cancellationToken)
        {
            var responseMessage = this.SendCommand("STARTTLS", cancellationToken);
            var commandAccepted = (responseMessage != null && responseMessage.StartsWith("220"));

            SslStream sslStream;
            // The validation callback is only supplied when trust is ignored; otherwise the
            // default chain and name checks apply during the handshake.
            if (this.ignoreSslTrust)
            {
                // Provide the RemoteCertificateValidationCallback to get around "errors" with the stream.
                sslStream = new SslStream(this.networkStream, false, CertificateValidation.RemoteCertificateValidationCallback, null);
            }
            else
            {
                sslStream = new SslStream(this.networkStream, false);
            }

            // The handshake runs even when STARTTLS was not answered with 220. In that case it
            // usually fails with an exception, which Open turns into an SmtpException.
            sslStream.AuthenticateAsClient(this.server, null, SslHelper.DefaultSslProtocols, !this.ignoreSslTrust/* check if we ARE NOT ignoring certificate validation */);

            // From here on all commands go through the TLS stream, while the raw socket is still
            // polled for Available in GetResponse.
            this.networkStream = sslStream;

            if (commandAccepted)
            {
                this.SupportsTls = true;
            }

            return new CommandResult(commandAccepted, responseMessage);
        }

        /// <summary>
        /// Sends a command to the SMTP server and waits for the response.
        /// </summary>
        /// <param name="command">
        /// The command to send to the SMTP server.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The response to the command from the SMTP server.
        /// </returns>
        private string SendCommand(string command, CancellationToken cancellationToken)
        {
            try
            {
                string responseMessage = null;
                if (!cancellationToken.IsCancellationRequested)
                {
                    // Convert the command string to bytes.
                    var data = Encoding.UTF8.GetBytes(command + CrLfTerminationSequence);

                    // Send the command to the SMTP server.
                    this.networkStream.Write(data, 0, data.Length);

                    // Get the response from the SMTP server.
                    try
                    {
                        // The response is read under the same token; if cancellation is requested,
                        // only a partial reply or an empty string may come back.
                        responseMessage = this.GetResponse(cancellationToken);
                    }
                    catch (SocketException exception)
                    {
                        // Set so the finally block logs the failure text as the response before
                        // the exception is rethrown and wrapped below.
                        responseMessage = exception.Message;
                        throw;
                    }
                    catch (IOException exception)
                    {
                        responseMessage = exception.Message;
                        throw;
                    }
                    finally
                    {
                        Logger.LogSmtpCommand(this.server, command, responseMessage, LogLevel.Verbose);
                    }
                }

                return responseMessage;
            }
            catch (SocketException exception)
            {
                Logger.LogError(string.Format("SocketException for SmtpConnection to {0}. Details: {1}\r\nCommand: {2}", this.server, exception, command));
                // This assumes the client is still set; after Close has nulled it, this line would
                // throw instead of logging.
                Logger.LogVerbose(string.Format("Socket.Connected = {0}", this.client.Connected));
                throw new SmtpException("Unable to connect to the specified SMTP server. " + exception.Message, exception);
            }
            catch (IOException exception)
            {
                Logger.LogError(string.Format("SocketException for SmtpConnection to {0}. Details: {1}\r\nCommand: {2}", this.server, exception, command));
                Logger.LogVerbose(string.Format("Socket.Connected = {0}", this.client.Connected));
                throw new SmtpException("Unable to connect to the specified SMTP server. " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Gets the response from the SMTP server.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that is used to indicate that the operation should be cancelled.
        /// </param>
        /// <returns>
        /// The response from the SMTP server.
        /// </returns>
        private string GetResponse(CancellationToken cancellationToken)
        {
            try
            {
                // Buffer to hold the response bytes.
                var sb = new StringBuilder();

                // Keep reading the network stream until there is no more data, with a 
                // timeout between each read to emulate the blocking behaviour of the 
                // read() function.

                // Read until we get a termination sequence (\r\n).
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // Reading continues while bytes are pending or no CRLF has arrived, which collects
                // multi-line replies that arrive together. The stopwatch limits the idle time
                // between reads, not the total time.
                while (!cancellationToken.IsCancellationRequested && (this.client.Available > 0 || !sb.Contains(CrLfTerminationSequence)) && stopWatch.ElapsedMilliseconds <= this.timeout)
                {
                    // Read blocks up to ReceiveTimeout; a timeout comes out as an IOException,
                    // which is wrapped below.
                    var readBuffer = new byte[ReadBufferSize];
                    var bytesRead = this.networkStream.Read(readBuffer, 0, readBuffer.Length);
                    if (bytesRead > 0)
                    {
                        // The idle timer restarts after each chunk of data, so a slow but steady
                        // server is not cut off.
                        stopWatch.Reset();
                        stopWatch.Start();
                        // Decoding each chunk on its own can split a multi-byte UTF-8 character
                        // across two reads; SMTP replies are normally ASCII.
                        var response = Encoding.UTF8.GetString(readBuffer, 0, bytesRead);
                        sb.Append(response);
                    }
                }

                stopWatch.Stop();

                // Get the response data from the network stream.
                return sb.ToString();
            }
            catch (SocketException exception)
            {
                Logger.LogError(string.Format("SocketException for SmtpConnection to server {0}. Details: {1}", this.server, exception));
                throw new SmtpException("Unable to connect to the specified SMTP server." + exception.Message, exception);
            }
            catch (IOException exception)
            {
                Logger.LogError(string.Format("SocketException for SmtpConnection to server {0}. Details: {1}", this.server, exception));
                throw new SmtpException("Unable to connect to the specified SMTP server. " + exception.Message, exception);
            }
        }

        #endregion
    }
}
