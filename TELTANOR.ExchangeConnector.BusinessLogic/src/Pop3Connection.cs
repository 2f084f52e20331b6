/*
 * Implements the client side of the POP3 protocol over one TCP connection, which can be secured
 * with TLS either before the greeting or after an STLS command. Callers are expected to call Open,
 * then Login, then the query and retrieval methods, and finally Close or Dispose. Every command
 * goes through SendCommand, which checks the connection (reopening it and logging in again with
 * the stored password if the socket has dropped), writes the command and reads either a
 * single-line reply with GetResponse or a dot-terminated reply with GetExtendedResponse. Most
 * query methods retry up to three attempts when a reply is neither +OK nor -ERR or cannot be
 * parsed, and they turn -ERR replies and transport errors into Pop3Exception, while Login reports
 * rejected credentials as false. The state they share is the TcpClient, the current stream
 * (replaced by an SslStream after a handshake), the APOP timestamp and the password.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

using TELTANOR.Components;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    ///  A class to communicate with a POP3 server.
    /// </summary>
    public class Pop3Connection : IDisposable
    {
        /// <summary>
        /// Upper bound on the bytes taken in one read by both response readers; GetExtendedResponse
        /// also carries up to three bytes of a split UTF-8 character into the next buffer, so those
        /// reads take fewer new bytes.
        /// </summary>
        private const int ReadBufferSize = 1024;

        // Response termination sequences
        private const string CrLfTerminationSequence = "\r\n";
        /// <summary>
        /// A multi-line reply ends with a line holding only a dot; together with the CRLF that ends
        /// the line before it, this gives the five characters checked at the end of LIST, UIDL, TOP
        /// and RETR replies.
        /// </summary>
        private const string ExtendedResponseTerminationSequence = "\r\n.\r\n";
        /// <summary>
        /// The blank line that separates message headers from the body; GetExtendedResponse uses
        /// its first position to cut the in-memory reply down to the headers when the message is
        /// streamed to a file.
        /// </summary>
        private const string HeaderContentSeparator = "\r\n\r\n";

        // Connection settings
        private readonly string server;
        private readonly int serverPort;
        private readonly SslMode sslMode;
        private readonly bool ignoreSslTlsTrust;
        /// <summary>
        /// Held in milliseconds and used both as the socket send and receive timeout and as the
        /// idle limit of the read loops.
        /// </summary>
        private readonly int timeout;
        /// <summary>
        /// When true, Open never records an APOP timestamp, so Login takes the USER/PASS path.
        /// </summary>
        private readonly bool disableAPop;

        // Login credentials
        private readonly string username;
        /// <summary>
        /// Kept after Login so that EnsureConnectionAvailable can log in again with it after
        /// reopening a dropped connection.
        /// </summary>
        private string currentPassword;

        // Data for the APOP command
        private string aPopString;

        // Communication objects
        private TcpClient client;
        /// <summary>
        /// Starts as a NetworkStream over the socket and is replaced by an SslStream once StartTls
        /// succeeds, so every later read and write goes through whichever one is current.
        /// </summary>
        private Stream networkStream;

        #region Class Constructors

        /// <summary>
        ///  Initializes a new instance of the Pop3Connection class.
        /// </summary>
        /// <param name="username">The username of the POP3 account.</param>
        /// <param name="server">The name of the POP3 server.</param>
        /// <param name="serverPort">The port of the POP3 server.</param>
        /// <param name="sslMode">Specifies whether SSL should be used.</param>
        /// <param name="ignoreSslTlsTrust">Specifies whether to ignore invalid SSL and TLS certificates.</param>
        /// <param name="timeout">The POP3 server communications timeout in seconds.</param>
        /// <param name="disableAPop">Specifies whether the use of APOP is disabled.</param>
        public Pop3Connection(string username, string server, int serverPort, SslMode sslMode, bool ignoreSslTlsTrust,
                              int timeout, bool disableAPop)
        {
            this.username = username;
            this.server = server;
            this.serverPort = serverPort;
            this.sslMode = sslMode;
            this.ignoreSslTlsTrust = ignoreSslTlsTrust;
            // The timeout arrives in seconds and is stored in milliseconds, e.g. 30 becomes 30000,
            // the unit that the socket timeouts and the Stopwatch checks expect.
            this.timeout = timeout * 1000;
            this.disableAPop = disableAPop;
        }

        #endregion

        #region Properties

        /// <summary>
        ///  Specifies whether the TCP connection to the POP3 server for the current object is open.
        /// </summary>
        public bool IsOpen
        {
            // False when no client exists yet or Close has set it to null; Connected reflects the
            // socket state as of its last I/O, so a peer that has just gone away may still read as
            // open.
            get { return client?.Client != null && client.Connected; }
        }

        /// <summary>
        ///  Specifies whether APOP is supported by the POP3 server.
        /// </summary>
        public bool IsAPopSupported { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///  Opens a TCP connection to the POP3 server with the settings defined by the client.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public void Open(CancellationToken cancellationToken)
        {
            // A cancelled call returns without connecting, leaving any previous client and stream
            // as they were.
            if (cancellationToken.IsCancellationRequested)
                return;

            try
            {
                Logger.LogPop3Command(server, username, "Opening connection", null, LogLevel.Verbose);

                // The client is created for IPv4 only, so the server name has to resolve to an
                // IPv4 address; NoDelay sends each short command at once instead of letting the
                // socket coalesce small writes.
                client = new TcpClient(AddressFamily.InterNetwork)
                {
                    NoDelay = true
                };
                client.Connect(server, serverPort);
                // Timeouts are set after Connect, so they bound reads and writes but not the
                // connect itself.
                client.ReceiveTimeout = timeout;
                client.SendTimeout = timeout;
                if (IsOpen)
                {
                    // A linger state enabled with zero seconds makes closing the socket drop any
                    // unsent data and reset the connection instead of waiting for a graceful
                    // shutdown.
                    if (AppSettings.LingerOption)
                    {
                        client.LingerState = new LingerOption(true, 0);
                    }

                    // The stream is built directly over the socket; all later protocol I/O uses
                    // networkStream rather than the client.
                    networkStream = new NetworkStream(client.Client);

                    // In explicit mode the server is expected to greet in plain text, so up to
                    // five seconds are given for the greeting to arrive before anything else is
                    // decided.
                    if (client.Available == 0 && sslMode == SslMode.Explicit)
                    {
                        WaitForAvailableData(5000, cancellationToken);
                    }

                    // A server that is still silent at this point, in any mode but Disabled, is
                    // treated as one that waits for the client's TLS handshake first, so the
                    // handshake starts before the greeting is read.
                    if (client.Available == 0 && sslMode != SslMode.Disabled)
                    {
                        StartTls();
                    }

                    // response stays null if GetResponse throws, so the log entry in the finally
                    // block records the attempt either way.
                    string response = null;
                    try
                    {
                        response = GetResponse(cancellationToken);
                    }
                    finally
                    {
                        Logger.LogPop3Command(server, username, "Opened connection", response, LogLevel.Verbose);
                    }

                    // If we got no response from the server, try to establish a secure connection
                    if (string.IsNullOrWhiteSpace(response) && sslMode != SslMode.Disabled && !(networkStream is SslStream))
                    {
                        // After this late handshake the greeting is not read again; because
                        // response is blank, the checks below are skipped and Open returns without
                        // examining a greeting.
                        StartTls();
                    }

                    // Only a non-blank greeting is checked; a blank one leaves IsAPopSupported and
                    // aPopString as they were before the call.
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        // Check for a valid initial POP3 server response
                        if (response.StartsWith("+OK"))
                        {
                            // Find out if APOP is supported and store the server timestamp if it is
                            if (disableAPop)
                            {
                                IsAPopSupported = false;
                                aPopString = null;
                            }
                            else
                            {
                                // The pattern looks for an angle-bracketed token after "+OK" with
                                // a dot before an "@" and keeps it with its brackets, as APOP
                                // hashes it; e.g. "+OK ready <1234.5678@host>" gives
                                // "<1234.5678@host>". Because the leading ".+" is greedy, the last
                                // such token on the line is taken.
                                Match match = Regex.Match(response, @"\+OK\s.+(<.+?\..+?@.+?>)");
                                if (match.Success)
                                {
                                    IsAPopSupported = true;
                                    aPopString = match.Groups[1].Value;
                                }
                                else
                                {
                                    IsAPopSupported = false;
                                    aPopString = null;
                                }
                            }

                            // Establish a secure session if SSL is not disabled
                            if (sslMode != SslMode.Disabled && !(networkStream is SslStream))
                            {
                                // STLS is sent only after a valid greeting and only while the
                                // stream is still plain; the reply must start with +OK before the
                                // handshake begins, and no new greeting is read afterwards.
                                string stlsResponse = SendCommand("STLS", false, null, cancellationToken);

                                if (stlsResponse != null && stlsResponse.StartsWith("+OK"))
                                {
                                    StartTls();
                                }
                                else
                                {
                                    string errorMessage;
                                    // A null reply means SendCommand saw a cancellation before
                                    // sending; any other text that is not +OK, including an empty
                                    // string, is quoted in the message.
                                    if (stlsResponse == null)
                                        errorMessage =
                                            "Unable to start a secure session with the POP3 server. No response was returned by the POP3 server after the STLS command. Check that SSL is supported by the POP3 server or disable SSL.";
                                    else
                                        errorMessage =
                                            "Unable to start a secure session with the POP3 server. Check that SSL is supported by the POP3 server or disable SSL. STLS response: " + stlsResponse;

                                    throw new Pop3Exception(errorMessage);
                                }
                            }
                        }
                        // An error was returned for the POP3 server initial response
                        else
                        {
                            // The greeting did not start with +OK: the text after "-ERR " becomes
                            // the exception detail, and any other reply is quoted whole.
                            Match match = Regex.Match(response, @"-ERR\s(.+)");
                            Logger.LogError("Unable to connect to POP3 server for mailbox " + username + " on server " + server + " due to an error returned by the POP3 server.");
                            Logger.LogError("POP3 Server initial response:\r\n" + response);
                            if (match.Success)
                            {
                                string errorData = match.Groups[1].Value;
                                throw new Pop3Exception("Unable to connect to the specified POP3 server.\r\n" +
                                                        "Server initial response: " + errorData);
                            }
                            else
                            {
                                string errorMessage = "Unable to connect to the specified POP3 server. No error data was returned by the POP3 server.\r\n" +
                                        "Server initial response: " + response;
                                throw new Pop3Exception(errorMessage);
                            }
                        }
                    }
                }
                else
                {
                    throw new Pop3Exception("Unable to connect to the specified POP3 server.");
                }
            }
            catch (ArgumentException ex)
            {
                // TcpClient.Connect throws ArgumentException, or a type derived from it, for a
                // null host name or a port outside the valid range; both are reported as an
                // invalid server name.
                throw new Pop3Exception("The specified POP3 server name is invalid.", ex);
            }
            catch (SocketException ex)
            {
                throw new Pop3Exception("Unable to connect to the specified POP3 server. " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                throw new Pop3Exception("Unable to connect to the specified POP3 server. " + ex.Message, ex);
            }
            catch (AuthenticationException ex)
            {
                // Certificate validation failures from AuthenticateAsClient arrive here; the
                // message points to the ignore-trust setting, which makes StartTls use a custom
                // validation callback.
                throw new Pop3Exception(
                    "Unable to establish a TLS session with the SMTP server. You may need to select Ignore Trust for SSL/TLS Certificates to be able to use a secure connection to this server.",
                    ex);
            }
            catch (NotSupportedException ex)
            {
                throw new Pop3Exception(
                    "Unable to connect to the specified POP3 server. The SSL connection could not be established. " + ex.Message,
                    ex);
            }
            catch (Win32Exception ex)
            {
                throw new Pop3Exception(
                    "Unable to connect to the specified POP3 server. Check that the TLS/SSL algorithm used by the POP3 server is enabled in Windows. " +
                    ex.Message, ex);
            }
        }

        /// <summary>
        ///  Logs in to the POP3 server.
        /// </summary>
        /// <param name="password">The password of the account.</param>
        /// <returns>
        ///  boolean value indicating whether account authentication was successful.
        /// </returns>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public bool Login(string password, CancellationToken cancellationToken)
        {
            // A cancelled token skips everything and yields false, the same value as rejected
            // credentials.
            if (!cancellationToken.IsCancellationRequested)
            {
                // Stored before any command, so a reconnect triggered inside SendCommand during
                // this login already has the password.
                currentPassword = password;

                int attemptCount = 0;

                // Login with APOP if it is supported
                if (IsAPopSupported)
                {
                    // APOP sends the lowercase hex MD5 digest of the greeting timestamp (brackets
                    // included) followed by the password, both as UTF-8, instead of the password
                    // itself; 16 hash bytes give 32 hex digits, hence the builder capacity.
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    byte[] byteArray = Encoding.UTF8.GetBytes(aPopString + password);
                    byte[] hash = md5.ComputeHash(byteArray);

                    StringBuilder stringBuilder = new StringBuilder(32);
                    foreach (byte b in hash)
                    {
                        stringBuilder.Append(b.ToString("x2"));
                    }

                    string hexString = stringBuilder.ToString();

                    string response = null;
                    // Up to three attempts are made while the server replies with something that
                    // is neither +OK nor -ERR, such as an empty read; the null that SendCommand
                    // returns under cancellation ends the loop through the check below.
                    while (attemptCount < 3)
                    {
                        response = SendCommand("APOP " + username + " " + hexString, false, null, cancellationToken);

                        // Abandon the APOP attempt and login normally if a -ERR response is returned
                        if (response != null && response.StartsWith("+OK"))
                        {
                            return true;
                        }

                        if (response != null && response.StartsWith("-ERR"))
                        {
                            Logger.LogWarning("Unable to login to mailbox " + username + " on server " + server);
                            Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ". Details:\r\n" + response);

                            // Switch back to normal login
                            Close(false, cancellationToken);
                            // A rejected APOP attempt is followed by a new connection rather than
                            // by USER on the same one. The flag has to be cleared after Open,
                            // because Open sets it again from the new greeting; the recursive call
                            // then takes the USER/PASS path, so it recurses only once.
                            Open(cancellationToken);
                            IsAPopSupported = false;

                            return Login(password, cancellationToken);
                        }

                        if (cancellationToken.IsCancellationRequested)
                            return false;
                        attemptCount++;
                    }

                    // After three replies that were neither +OK nor -ERR, the last one is quoted
                    // in the exception.
                    if (response != null)
                    {
                        string errorMessage = "The POP3 server is sending invalid data to the client. Command: APOP, Response: " + response;
                        throw new Pop3Exception(errorMessage);
                    }

                    throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was received. Command: APOP");
                }

                // Login normally if APOP is not supported
                do
                {
                    // USER/PASS path: -ERR to USER or PASS returns false, +OK to PASS returns
                    // true, and a PASS reply that is neither ends the login with an exception
                    // straight away; only unusable USER replies are retried, up to three times in
                    // total.
                    string response = SendCommand("USER " + username, false, null, cancellationToken);
                    if (response != null && response.StartsWith("+OK"))
                    {
                        // SendCommand masks the password in its log entry.
                        string passResponse = SendCommand("PASS " + password, false, null, cancellationToken);
                        if (passResponse != null && passResponse.StartsWith("+OK"))
                        {
                            return true;
                        }

                        if (passResponse != null && passResponse.StartsWith("-ERR"))
                        {
                            Logger.LogWarning("Unable to login to mailbox " + username + " on server " + server);
                            Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + passResponse);
                            return false;
                        }

                        throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: USER");
                    }

                    if (response != null && response.StartsWith("-ERR"))
                    {
                        Logger.LogWarning("Unable to login to mailbox " + username + " on server " + server);
                        Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                        return false;
                    }

                    if (cancellationToken.IsCancellationRequested)
                        return false;
                    attemptCount++;
                } while (attemptCount < 3);

                throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: USER");
            }

            // Cancellation has been requested
            return false;
        }

        /// <summary>
        ///  Retrieves the list of messages for the POP3 account.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public Pop3MailMessage[] GetMessageList(int messageNumber, CancellationToken cancellationToken)
        {
            // messageNumber 0 asks for the whole mailbox with multi-line UIDL and LIST replies,
            // and a positive number asks for one message with single-line replies. UIDL is sent
            // first and must succeed before LIST is sent; the two replies are then paired by
            // position.
            int attemptCount = 0;

            List<Pop3MailMessage> messages = new List<Pop3MailMessage>();

            // Use extended responses if we are retrieving the whole list
            while (attemptCount < 3)
            {
                string command;
                if (messageNumber > 0)
                    command = string.Format("UIDL {0}", messageNumber);
                else
                    command = "UIDL";

                bool useExtendedResponse = (messageNumber == 0);

                string response = SendCommand(command, useExtendedResponse, null, cancellationToken);

                if (response != null && response.StartsWith("+OK"))
                {
                    // A multi-line reply that has not reached its closing dot line, for example
                    // after a read that timed out, is treated like an unusable reply, and the
                    // whole exchange is retried.
                    if (!useExtendedResponse || response.EndsWith(ExtendedResponseTerminationSequence))
                    {
                        string listResponse = null;
                        try
                        {
                            string listCommand;
                            if (messageNumber > 0)
                                listCommand = string.Format("LIST {0}", messageNumber);
                            else
                                listCommand = "LIST";
                            listResponse = SendCommand(listCommand, useExtendedResponse, null, cancellationToken);

                            if (listResponse != null && listResponse.StartsWith("+OK"))
                            {
                                if (!useExtendedResponse || listResponse.EndsWith(ExtendedResponseTerminationSequence))
                                {
                                    // The patterns capture every repeated line: for "+OK 2
                                    // messages\r\n1 120\r\n2 340\r\n.\r\n" the Captures of group 1
                                    // hold the numbers 1 and 2, and those of group 2 hold the
                                    // sizes 120 and 340. The single form reads "+OK 3 1500" as
                                    // number 3, size 1500.
                                    string pattern;
                                    if (messageNumber > 0)
                                        pattern = @"\+OK.*?([0-9]+)\s([0-9]+)";
                                    else
                                        pattern = @"\+OK.*?\r\n(?:([0-9]+)\s([0-9]+)\r\n)+\.";

                                    Match listMatch = Regex.Match(listResponse, pattern);

                                    // UIDL lines give the message number and the unique id, whose
                                    // ".+" runs to the end of the line; for "+OK 3 AbC9\r\n" group
                                    // 2 is "AbC9".
                                    string uidlPattern;
                                    if (messageNumber > 0)
                                        uidlPattern = @"\+OK.*?([0-9]+)\s(.+)\r\n";
                                    else
                                        uidlPattern = @"\+OK.*?\r\n(?:([0-9]+)\s(.+)\r\n)+\.";
                                    Match uidlMatch = Regex.Match(response, uidlPattern);

                                    // A UIDL reply that does not match leaves every MessageId
                                    // unset but still yields the LIST entries.
                                    int uidlCount;
                                    if (uidlMatch.Success)
                                    {
                                        uidlCount = uidlMatch.Groups[2].Captures.Count;
                                    }
                                    else
                                    {
                                        uidlCount = 0;
                                    }

                                    // Entries come from LIST, and the i-th UIDL id is given to the
                                    // i-th LIST entry without comparing message numbers, so both
                                    // replies are expected to list messages in the same order;
                                    // LIST entries beyond the UIDL count get no id.
                                    for (int i = 0; i < listMatch.Groups[1].Captures.Count; i++)
                                    {
                                        Pop3MailMessage message = new Pop3MailMessage();

                                        // Convert.ToInt32 throws OverflowException for values
                                        // beyond Int32, e.g. a size of 3000000000, which the
                                        // catches below turn into a retry.
                                        message.Number = Convert.ToInt32(listMatch.Groups[1].Captures[i].Value);
                                        if (i < uidlCount)
                                        {
                                            message.MessageId = uidlMatch.Groups[2].Captures[i].Value;
                                        }

                                        // DateDownloaded records the local time when the list is
                                        // built, not when the message data is fetched.
                                        message.DateDownloaded = DateTime.Now;
                                        message.Size = Convert.ToInt32(listMatch.Groups[2].Captures[i].Value);

                                        messages.Add(message);
                                    }
                                }
                            }
                        }
                        catch (FormatException ex)
                        {
                            // The first two parse failures resend both UIDL and LIST; the third
                            // throws and quotes the LIST reply.
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            string errorMessage;
                            if (listResponse != null)
                                errorMessage = "The POP3 server is sending invalid data to the client. Command: LIST, Response: " + listResponse;
                            else
                                errorMessage = "The POP3 server is sending invalid data to the client. Command: LIST";

                            throw new Pop3Exception(errorMessage, ex);
                        }
                        catch (OverflowException ex)
                        {
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            string errorMessage;
                            if (listResponse != null)
                                errorMessage = "The POP3 server is sending invalid data to the client. Command: LIST, Response: " + listResponse;
                            else
                                errorMessage = "The POP3 server is sending invalid data to the client. Command: LIST";

                            throw new Pop3Exception(errorMessage, ex);
                        }

                        // Once UIDL has succeeded, the method returns here with whatever LIST
                        // produced, so a LIST reply that is not +OK or lacks its terminator gives
                        // an empty array rather than a retry.
                        return messages.ToArray();
                    }
                }

                // -ERR to UIDL is not retried; the text after "-ERR " goes into the exception.
                if (response != null && response.StartsWith("-ERR"))
                {
                    Logger.LogWarning("Unable to get the list of messages for mailbox " + username + " on server " + server);
                    Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                    Match match = Regex.Match(response, @"-ERR\s(.+)");
                    if (match.Success)
                    {
                        string errorData = match.Groups[1].Value;
                        throw new Pop3Exception("Unable to the retrieve message IDs.\r\n" +
                                                "Details: " + errorData);
                    }
                    throw new Pop3Exception("Unable to retrieve the message IDs. No error data was returned by the POP3 server.");
                }

                // Any other UIDL reply is retried; under cancellation SendCommand returns null and
                // the method returns the list built so far instead of throwing.
                if (!cancellationToken.IsCancellationRequested)
                {
                    attemptCount++;
                    continue;
                }

                return messages.ToArray();
            }

            // Reached after three attempts without a usable UIDL reply.
            throw new Pop3Exception(
                "The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: LIST/UIDL");
        }

        /// <summary>
        ///  Gets the message count of the POP3 account.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public int GetMessageCount(CancellationToken cancellationToken)
        {
            // STAT replies "+OK count size", and only the count is read, e.g. "+OK 5 12345" gives
            // 5. Unusable replies and numbers beyond Int32 are retried up to three times, while
            // -ERR throws at once. A cancelled token makes each SendCommand return null, so all
            // three attempts are used up and the final exception is thrown.
            int attemptCount = 0;

            while (attemptCount < 3)
            {
                string response = SendCommand("STAT", false, null, cancellationToken);
                if (response != null && response.StartsWith("+OK"))
                {
                    Match match = Regex.Match(response, @"\+OK\s([0-9]+)");
                    if (match.Success)
                    {
                        string messageCount = match.Groups[1].Value;
                        try
                        {
                            return Convert.ToInt32(messageCount);
                        }
                        catch (FormatException ex)
                        {
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            // The reply is followed by a CRLF and the parse error text, so the
                            // exception shows both.
                            string errorMessage = "The POP3 server is sending invalid data to the client. Command: STAT, Response: " +
                                                  response + CrLfTerminationSequence;
                            throw new Pop3Exception(errorMessage + ex.Message, ex);
                        }
                        catch (OverflowException ex)
                        {
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            string errorMessage = "The POP3 server is sending invalid data to the client. Command: STAT, Response: " +
                                                  response + CrLfTerminationSequence;
                            throw new Pop3Exception(errorMessage + ex.Message, ex);
                        }
                    }
                }

                if (response != null && response.StartsWith("-ERR"))
                {
                    Logger.LogWarning("Unable to get the message count for mailbox " + username + " on server " + server);
                    Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                    Match match = Regex.Match(response, @"-ERR\s(.+)");
                    if (match.Success)
                    {
                        string errorData = match.Groups[1].Value;
                        throw new Pop3Exception("Unable to receive a message count.\r\n" + errorData);
                    }
                    throw new Pop3Exception("Unable to receive a message count. No error data was returned by the POP3 server.");
                }

                attemptCount++;
            }

            throw new Pop3Exception("The POP3 server is sending invalid data to the client. Command: STAT");
        }

        /// <summary>
        ///  Gets the message size for the specified message number.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public int GetMessageSize(int messageNumber, CancellationToken cancellationToken)
        {
            // LIST with a number answers "+OK number size", and the second number is returned,
            // e.g. "+OK 3 1500" gives 1500; retries and errors follow the same pattern as
            // GetMessageCount.
            int attemptCount = 0;

            while (attemptCount < 3)
            {
                string response = SendCommand(string.Format("LIST {0}", messageNumber), false, null, cancellationToken);
                if (response != null && response.StartsWith("+OK"))
                {
                    Match match = Regex.Match(response, @"\+OK\s[0-9]+\s([0-9]+)");
                    if (match.Success)
                    {
                        string messageCount = match.Groups[1].Value;
                        try
                        {
                            return Convert.ToInt32(messageCount);
                        }
                        catch (FormatException ex)
                        {
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            throw new Pop3Exception("The POP3 server is sending invalid data to the client. Command: LIST", ex);
                        }
                        catch (OverflowException ex)
                        {
                            if (attemptCount < 2)
                            {
                                attemptCount++;
                                continue;
                            }

                            throw new Pop3Exception("The POP3 server is sending invalid data to the client. Command: LIST", ex);
                        }
                    }
                }

                if (response != null && response.StartsWith("-ERR"))
                {
                    Logger.LogWarning("Unable to get the message size for mailbox " + username + " on server " + server);
                    Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                    Match match = Regex.Match(response, @"-ERR\s(.+)");
                    if (match.Success)
                    {
                        string errorData = match.Groups[1].Value;
                        throw new Pop3Exception("Unable to retrieve message IDs.\r\n" + errorData);
                    }
                    throw new Pop3Exception("Unable to retrieve message IDs. No error data was returned by the POP3 server.");
                }

                attemptCount++;
            }

            throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: LIST");
        }

        /// <summary>
        ///  Gets the raw message headers for the message number specified.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public void GetMessageHeader(Pop3MailMessage message, int messageNumber, CancellationToken cancellationToken)
        {
            // "TOP n 0" asks for the headers and no body lines; the reply must start with +OK and
            // end with the dot line before ExtractRawHeaders strips the status line and the
            // terminator. The messageNumber argument, not message.Number, selects the message on
            // the server.
            int attemptCount = 0;

            while (attemptCount < 3)
            {
                string response = SendCommand(string.Format("TOP {0} 0", messageNumber), true, null, cancellationToken);
                if (response != null && response.StartsWith("+OK") && response.EndsWith(ExtendedResponseTerminationSequence))
                {
                    string headers = ExtractRawHeaders(response);
                    if (headers != null)
                    {
                        message.RawHeaders = headers;
                        return;
                    }
                    // A reply whose terminator sequence also appears before its end gets null from
                    // ExtractRawHeaders and counts as a failed attempt.
                    attemptCount++;
                }
                else
                {
                    if (response != null && response.StartsWith("-ERR"))
                    {
                        Logger.LogWarning("Unable to get the message header for mailbox " + username + " on server " + server);
                        Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                        Match match = Regex.Match(response, @"-ERR\s(.+)");
                        if (match.Success)
                        {
                            string errorData = match.Groups[1].Value;
                            throw new Pop3Exception("Unable to retrieve a message header.\r\n" +
                                                    "Details: " + errorData);
                        }
                        throw new Pop3Exception("Unable to retrieve a message header. No error data was returned by the POP3 server.");
                    }

                    attemptCount++;
                }
            }

            throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: TOP");
        }

        /// <summary>
        ///  Gets the message top lines for the specified message.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public void GetMessageTopLines(Pop3MailMessage message, int lines, CancellationToken cancellationToken)
        {
            // Works like GetMessageHeader, but takes the number from message.Number and also asks
            // for the given count of body lines; ExtractRawHeaders then returns the headers, the
            // blank line and those body lines together, all stored in RawHeaders. Cancellation
            // ends the loop and reaches the final exception.
            int attemptCount = 0;

            while (attemptCount < 3 && !cancellationToken.IsCancellationRequested)
            {
                string response = SendCommand(string.Format("TOP {0} {1}", message.Number, lines), true, null, cancellationToken);
                if (response != null && response.StartsWith("+OK") && response.EndsWith(ExtendedResponseTerminationSequence))
                {
                    string headers = ExtractRawHeaders(response);
                    if (headers != null)
                    {
                        message.RawHeaders = headers;
                        return;
                    }
                    attemptCount++;
                }
                else
                {
                    if (response != null && response.StartsWith("-ERR"))
                    {
                        Logger.LogWarning("Unable to get the message header for mailbox " + username + " on server " + server);
                        Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                        Match match = Regex.Match(response, @"-ERR\s(.+)");
                        if (match.Success)
                        {
                            string errorData = match.Groups[1].Value;
                            throw new Pop3Exception("Unable to retrieve a message header.\r\n" + "Details: " + errorData);
                        }

                        throw new Pop3Exception("Unable to retrieve a message header. No error data was returned by the POP3 server.");
                    }

                    // Under cancellation the loop condition ends the loop anyway, so the count is
                    // left unchanged.
                    if (!cancellationToken.IsCancellationRequested)
                        attemptCount++;
                }
            }

            throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: TOP");
        }

        /// <summary>
        ///  Gets the message data for the specified message.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public void GetMessageData(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            int attemptCount = 0;

            // Each attempt creates the temporary file through the message, opens its path and lets
            // SendCommand stream the RETR reply into it; the using block closes the file stream
            // before the reply is checked.
            string command = string.Format("RETR {0}", message.Number);

            while (attemptCount < 3)
            {
                try
                {
                    message.CreateTempFile();

                    string response;
                    using (
                        FileStream messageDataStream = new FileStream(message.MessageDataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        // With a data stream, GetExtendedResponse returns only the status line and
                        // headers followed by an appended terminator, while the full reply goes to
                        // the file, so ExtractRawHeaders below yields just the headers.
                        response = SendCommand(command, true, messageDataStream, cancellationToken);
                    }

                    // No terminator check is made here: once the header/body separator was seen,
                    // GetExtendedResponse appended the terminator to the returned text itself, and
                    // ExtractRawHeaders returns null for text without it, which counts as a failed
                    // attempt.
                    if (response != null && response.StartsWith("+OK"))
                    {
                        string headers = ExtractRawHeaders(response);
                        if (headers != null)
                        {
                            message.RawHeaders = headers;

                            return;
                        }

                        attemptCount++;
                    }
                    else
                    {
                        if (response != null && response.StartsWith("-ERR"))
                        {
                            Logger.LogWarning("Unable to get the message data for mailbox " + username + " on server " + server);
                            Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);
                            Match match = Regex.Match(response, @"-ERR\s(.+)");
                            if (match.Success)
                            {
                                string errorData = match.Groups[1].Value;
                                throw new Pop3Exception("Unable to retrieve message data.\r\n" + "Details: " + errorData);
                            }

                            throw new Pop3Exception("Unable to retrieve message data. No error data was returned by the POP3 server.");
                        }

                        attemptCount++;
                    }
                }
                catch (IOException ex)
                {
                    // SendCommand already wraps its own IOExceptions as Pop3Exception, so these
                    // catches see errors from CreateTempFile and from opening or disposing the
                    // FileStream.
                    string errorMessage = "Unable to write to the temporary file " + message.MessageDataPath + " for mailbox " + username + " on server " + server + ".";
                    throw new Pop3Exception(errorMessage, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    string errorMessage = "Unable to write to the temporary file " + message.MessageDataPath + " for mailbox " + username + " on server " + server + ".";
                    throw new Pop3Exception(errorMessage, ex);
                }
                catch (SecurityException ex)
                {
                    string errorMessage = "Unable to write to the temporary file " + message.MessageDataPath + " for mailbox " + username + " on server " + server + ".";
                    throw new Pop3Exception(errorMessage, ex);
                }
            }

            throw new Pop3Exception("The POP3 server is sending invalid data to the client. No error data was returned by the POP3 server. Command: RETR");
        }

        /// <summary>
        ///  Gets the message ID of the specified message number.
        /// </summary>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public string GetMessageIdByMessageNumber(int messageNumber, CancellationToken cancellationToken)
        {
            // Uses the single-message form of GetMessageList; null comes back when that list is
            // empty, for instance under cancellation, and MessageId itself can be null when the
            // UIDL line did not parse.
            Pop3MailMessage[] msgs = GetMessageList(messageNumber, cancellationToken);

            if (msgs.Length == 0)
                return null;

            return msgs[0].MessageId;
        }

        /// <summary>
        ///  Deletes the specified message.
        /// </summary>
        /// <param name="message">The Pop3MailMessage to delete.</param>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        public void DeleteMessage(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            // DELE is sent once with no retry, and any reply other than +OK throws, including the
            // null of a cancelled SendCommand. POP3 servers apply deletions only when the session
            // ends with QUIT, which Close skips when it is forced or cancelled.
            string command = string.Format("DELE {0}", message.Number);
            string response = SendCommand(command, false, null, cancellationToken);
            if (response == null || !response.StartsWith("+OK"))
            {
                Logger.LogWarning("Unable to delete a message for mailbox " + username + " on server " + server + ".");
                Logger.LogWarning("Error returned by the POP3 server for mailbox " + username + " on server " + server + ":\r\n" + response);

                if (response != null)
                {
                    Match match = Regex.Match(response, @"-ERR\s(.+)");
                    if (match.Success)
                    {
                        string errorData = match.Groups[1].Value;
                        string errorMessage = string.Format("Unable to delete message {0}.\r\nDetails: {1}", message.Number, errorData);
                        throw new Pop3Exception(errorMessage);
                    }

                    string errorMessage2 = string.Format("Unable to delete message {0}. No error data was returned by the POP3 server.", message.Number);
                    throw new Pop3Exception(errorMessage2);
                }

                string errorMessage3 = string.Format("Unable to delete message {0}. No error data was returned by the POP3 server.", message.Number);
                throw new Pop3Exception(errorMessage3);
            }
        }

        /// <summary>
        ///  Closes the TCP connection to the POP3 server.
        /// </summary>
        public void Close(bool forceImmediate, CancellationToken cancellationToken)
        {
            // Does nothing when there is no client; afterwards client is null, so a second call
            // does nothing and IsOpen reads false.
            if (client != null)
            {
                // QUIT is sent only for a graceful close on a readable, writable, open connection;
                // its failures are ignored because the socket is closed next regardless.
                if (!cancellationToken.IsCancellationRequested && !forceImmediate && networkStream != null && networkStream.CanWrite && networkStream.CanRead && IsOpen)
                {
                    try
                    {
                        SendCommand("QUIT", false, null, cancellationToken);
                    }
                    catch (Pop3Exception)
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

                try
                {
                    // client.Close releases the socket; networkStream keeps its reference and is
                    // disposed only by Dispose.
                    client.Close();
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

                client = null;
            }
        }

        /// <summary>
        ///  Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Close is not called here, so no QUIT is sent; after a Close, client is already null
            // and only the stream is disposed.
            client?.Dispose();
            networkStream?.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        ///  Creates an SSL stream over the current TCP connection to the POP3 server and starts a secure session with the server.
        /// </summary>
        private void StartTls()
        {
            // The SslStream wraps whatever networkStream holds, normally the plain NetworkStream,
            // and closes it when it is itself closed, because leaveInnerStreamOpen is false.
            SslStream ssl;
            if (ignoreSslTlsTrust)
            {
                // With trust ignored, the certificate check is left to the callback from
                // CertificateValidation, and revocation checking is turned off in the handshake
                // below.
                ssl = new SslStream(networkStream, false, CertificateValidation.RemoteCertificateValidationCallback);
            }
            else
            {
                ssl = new SslStream(networkStream, false);
            }

            // The server name is the TLS target host, no client certificates are offered, and the
            // protocols come from SslHelper. If the handshake throws, networkStream still holds
            // the plain stream; only success replaces it.
            ssl.AuthenticateAsClient(server, null, SslHelper.DefaultSslProtocols, !ignoreSslTlsTrust);
            networkStream = ssl;
        }

        /// <summary>
        ///  Waits for data to become available on the TCP connection for up to the specified timeout.
        /// </summary>
        private void WaitForAvailableData(int waitTimeMilliseconds, CancellationToken cancellationToken)
        {
            // Polls every 250 ms until data arrives, the socket disconnects, cancellation is
            // requested or the limit passes; with 5000 ms that is about twenty polls. When data
            // did arrive, a further 500 ms pause lets the rest of the greeting come in before it
            // is read.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            while (!cancellationToken.IsCancellationRequested
                    && client.Connected && client.Available == 0 && timer.ElapsedMilliseconds <= waitTimeMilliseconds)
                Thread.Sleep(250);

            if (client.Available > 0 && !cancellationToken.IsCancellationRequested)
                Thread.Sleep(500);
        }

        /// <summary>
        ///  Checks that the TCP connection to the POP3 server is available and if attemptReconnect is true and the connection is not available,
        ///  tries to reconnect to the POP3 server.
        /// </summary>
        private void EnsureConnectionAvailable(bool attemptReconnect, CancellationToken cancellationToken)
        {
            // Only a call with attemptReconnect true, as from SendCommand, can change anything;
            // the readers pass false, and for them the method has no effect.
            if (cancellationToken.IsCancellationRequested)
                return;

            if (!networkStream.CanRead || !networkStream.CanWrite || !client.Connected)
            {
                if (attemptReconnect)
                {
                    // Reconnecting happens only when the socket itself reports disconnected: the
                    // connection is closed, reopened and logged in again with the stored password.
                    // Close skips QUIT in that state, so it does not call back into SendCommand. A
                    // stream that cannot read or write while the socket still reports connected is
                    // left as it is.
                    bool connectionOpen = client.Connected;
                    if (!connectionOpen)
                    {
                        Close(false, cancellationToken);
                        Open(cancellationToken);
                        connectionOpen = Login(currentPassword, cancellationToken);
                    }

                    // A login rejected after reconnecting becomes a lost-connection exception.
                    if (!connectionOpen)
                    {
                        Logger.LogError("Connection to the POP3 server reported lost on mailbox " + username + ", server " + server + ".");
                        Logger.LogError(string.Format("ns.CanRead = {0}, client.Connected = {1}", networkStream.CanRead, client.Connected));
                        throw new Pop3Exception("The connection to the POP3 server has been lost.");
                    }
                }
            }
        }

        /// <summary>
        ///  Sends a command to the POP3 server.
        /// </summary>
        /// <param name="command">The command to send.</param>
        /// <param name="multiLineResponse">Specifies whether the command may return multiple lines.</param>
        /// <param name="messageDataStream">The stream to write the extended response to.</param>
        /// <returns>
        ///  The response from the POP3 server.
        /// </returns>
        /// <exception cref="Pop3Exception">
        ///  <para>
        ///   - or -
        ///  </para>
        ///  <para>
        ///   The POP3 server returns an error.
        ///  </para>
        /// </exception>
        private string SendCommand(string command, bool multiLineResponse, Stream messageDataStream, CancellationToken cancellationToken)
        {
            // throws Pop3Exception
            EnsureConnectionAvailable(true, cancellationToken);

            // The comparison is ordinal, so only the exact "PASS " prefix that Login sends is
            // masked in the log.
            string loggedCommand = command.StartsWith("PASS ", StringComparison.Ordinal) ? "PASS ********" : command;

            try
            {
                string response = null;
                // Under cancellation nothing is written and null is returned; callers treat null
                // as neither +OK nor -ERR.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // Commands go out as UTF-8 followed by CRLF, e.g. "STAT" becomes the six bytes
                    // "STAT\r\n".
                    byte[] byteArray = Encoding.UTF8.GetBytes(command + CrLfTerminationSequence);
                    networkStream.Write(byteArray, 0, byteArray.Length);

                    try
                    {
                        if (multiLineResponse)
                            response = GetExtendedResponse(messageDataStream, cancellationToken);
                        else
                            response = GetResponse(cancellationToken);
                    }
                    catch (SocketException ex)
                    {
                        // The exception text is logged in place of a reply; the finally block
                        // writes the log entry before the outer catch wraps the exception.
                        response = ex.Message;
                        throw;
                    }
                    catch (IOException ex)
                    {
                        response = ex.Message;
                        throw;
                    }
                    finally
                    {
                        Logger.LogPop3Command(server, username, loggedCommand, response, LogLevel.Verbose);
                    }
                }

                return response;
            }
            catch (SocketException ex)
            {
                // Errors on QUIT are not logged as errors, since Close ignores them anyway.
                if (command != "QUIT")
                {
                    Logger.LogError(string.Format("SocketException for mailbox {0} on server {1}. Details: {2}\r\nCommand: {3}", username, server, ex, loggedCommand));
                    Logger.LogVerbose(string.Format("Socket.Connected = {0}", client.Connected));
                }
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                if (command != "QUIT")
                {
                    Logger.LogError(string.Format("IOException for mailbox {0} on server {1}. Details: {2}\r\nCommand: {3}", username, server, ex, loggedCommand));
                    Logger.LogVerbose(string.Format("Socket.Connected = {0}", client.Connected));
                }
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
        }

        /// <summary>
        ///  Gets the response from the POP3 server.
        /// </summary>
        private string GetResponse(CancellationToken cancellationToken)
        {
            // throws Pop3Exception
            EnsureConnectionAvailable(false, cancellationToken);

            try
            {
                StringBuilder stringBuilder = new StringBuilder();

                Stopwatch timer = new Stopwatch();
                timer.Start();
                // Reads until the text holds a CRLF and no bytes are pending, so a multi-line
                // reply that arrives in one burst is still read whole. The Stopwatch restarts on
                // every non-empty read, so timeout limits the idle time rather than the total; a
                // blocking Read that exceeds the socket's ReceiveTimeout throws IOException
                // instead.
                while (!cancellationToken.IsCancellationRequested && (client.Available > 0 || !stringBuilder.Contains(CrLfTerminationSequence))
                        && timer.ElapsedMilliseconds <= timeout)
                {
                    byte[] buffer = new byte[ReadBufferSize];
                    int bytesRead = networkStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                    {
                        timer.Reset();
                        timer.Start();

                        // Each chunk is decoded as UTF-8 on its own.
                        string res = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        stringBuilder.Append(res);
                    }
                }
                timer.Stop();

                // An empty string is returned when nothing arrived before the limit or before
                // cancellation; Open relies on this to detect a silent server.
                return stringBuilder.ToString();
            }
            catch (SocketException ex)
            {
                Logger.LogError(string.Format("SocketException for mailbox {0} on server {1}. Details: {2}", username, server, ex));
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                Logger.LogError(string.Format("IOException for mailbox {0} on server {1}. Details: {2}", username, server, ex));
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
        }

        /// <summary>
        ///  Gets the extended response from the POP3 server.
        /// </summary>
        private string GetExtendedResponse(Stream messageDataStream, CancellationToken cancellationToken)
        {
            // throws Pop3Exception
            EnsureConnectionAvailable(false, cancellationToken);

            Logger.LogVerbose("Started receiving an extended response for mailbox " + username + " on server " + server + ".");

            MessageStreamWriter messageStreamWriter = null;

            try
            {
                // isEndOfHeaders in fact records that the first reply line is complete, and
                // isErrorResponse records whether that line failed to start with +OK.
                // headerEndIndex stays -1 until the header/body separator is found, which can only
                // happen when streaming to a file; without a data stream it stays -1, so the
                // encoding check below runs on every chunk.
                bool isEndOfHeaders = false;
                bool isErrorResponse = false;
                int headerEndIndex = -1;
                StringBuilder responseStringBuilder = new StringBuilder();
                // responseBuffer sees only the raw bytes and is given the line and reply
                // terminators; the loop relies on its IsEndOfExtendedResponse and IsEndOfLine
                // flags to stop.
                RollingBuffer responseBuffer = new RollingBuffer(CrLfTerminationSequence, ExtendedResponseTerminationSequence, ReadBufferSize);
                Stopwatch timer = new Stopwatch();
                timer.Start();
                Encoding encoding = Encoding.UTF8;
                // The first bytes of a character that a read cut off; they are decoded with the rest of it after the next read.
                byte[] cutCharacter = new byte[0];
                // Keeps reading while bytes are pending, or otherwise until the terminator is seen
                // or the idle timeout passes; a timeout of 0 removes the idle limit here, leaving
                // Read to block as long as the socket allows.
                while (!cancellationToken.IsCancellationRequested && (client.Available > 0 || (!responseBuffer.IsEndOfExtendedResponse
                        && (timeout == 0 || timer.ElapsedMilliseconds <= timeout))))
                {
                    byte[] buffer = new byte[ReadBufferSize];
                    // Bytes of a character cut off by the previous read go first, and the new
                    // bytes are read after them, so Read gets that many fewer bytes of room.
                    cutCharacter.CopyTo(buffer, 0);
                    int bytesRead = networkStream.Read(buffer, cutCharacter.Length, buffer.Length - cutCharacter.Length);
                    if (bytesRead > 0)
                    {
                        timer.Reset();
                        timer.Start();
                        // responseBuffer gets only the new bytes, never the carried ones a second
                        // time.
                        responseBuffer.Write(buffer, cutCharacter.Length, bytesRead);

                        bytesRead += cutCharacter.Length;
                        // Worked case: the previous read ended with E2 82, the first two bytes of
                        // the three-byte "€". They sit at buffer[0..1], 100 new bytes land at
                        // 2..101, and the total is 102; if byte 101 is ASCII the new cut is 0 and
                        // all 102 bytes, including the whole "€", are decoded.
                        cutCharacter = new byte[GetCutCharacterLength(buffer, bytesRead, encoding)];
                        bytesRead -= cutCharacter.Length;
                        Array.Copy(buffer, bytesRead, cutCharacter, 0, cutCharacter.Length);

                        string res = encoding.GetString(buffer, 0, bytesRead);

                        // Automatically fix some bad encodings submitted by email clients
                        if (headerEndIndex == -1)
                        {
                            // Round-trip test while the headers are still open: bytes that are not
                            // valid UTF-8 decode to replacement characters, whose UTF-8 bytes are
                            // normally not found in the buffer. The same bytes are then decoded
                            // with EncodingHelper.IsoEncoding, and if that round-trips it is used
                            // for the rest of this reply; from then on GetCutCharacterLength
                            // returns 0 and no bytes are carried.
                            bool contains = buffer.ContainsSequence(Encoding.UTF8.GetBytes(res));
                            if (!contains)
                            {
                                string res2 = EncodingHelper.IsoEncoding.GetString(buffer, 0, bytesRead);
                                bool contains2 = buffer.ContainsSequence(EncodingHelper.IsoEncoding.GetBytes(res2));
                                if (contains2)
                                {
                                    res = res2;
                                    encoding = EncodingHelper.IsoEncoding;
                                }
                            }
                        }

                        bool writeMessageDataAndHeader = false;
                        // Without a data stream everything is kept in memory; with one, text is
                        // kept only until the header separator turns up.
                        if (messageDataStream == null || headerEndIndex == -1)
                        {
                            responseStringBuilder.Append(res);

                            if (messageDataStream != null && headerEndIndex == -1)
                            {
                                // When the separator appears, all text so far, status line
                                // included, is handed to a writer created with the current
                                // encoding. The in-memory copy is then cut back to just before the
                                // blank line and the terminator is appended, e.g. "+OK\r\nH:
                                // v\r\n\r\nbody" becomes "+OK\r\nH: v\r\n.\r\n".
                                headerEndIndex = responseStringBuilder.IndexOf(HeaderContentSeparator);
                                if (headerEndIndex >= 0 && headerEndIndex <= responseStringBuilder.Length - HeaderContentSeparator.Length)
                                {
                                    if (messageStreamWriter == null)
                                    {
                                        messageStreamWriter = new MessageStreamWriter(messageDataStream, encoding);
                                        messageStreamWriter.Write(responseStringBuilder.ToString());
                                        // The flag stops this chunk, already part of the
                                        // accumulated text, from being written a second time
                                        // below.
                                        writeMessageDataAndHeader = true;
                                        Logger.LogVerbose("Temporary file " + messageStreamWriter.FileName + " successfully written to.");
                                    }

                                    responseStringBuilder.Remove(headerEndIndex, responseStringBuilder.Length - headerEndIndex);
                                    responseStringBuilder.Append(ExtendedResponseTerminationSequence);
                                }
                            }
                        }

                        // After the split, every later chunk, up to and including the closing dot
                        // line, goes to the writer only.
                        if (messageStreamWriter != null && !writeMessageDataAndHeader)
                        {
                            messageStreamWriter.Write(res);
                        }

                        if (!isEndOfHeaders)
                        {
                            // The first complete line is the status line; anything other than +OK
                            // marks an error reply.
                            int endOfLineIndex = responseStringBuilder.IndexOf(CrLfTerminationSequence, 0);
                            if (endOfLineIndex >= 0)
                            {
                                isEndOfHeaders = true;
                                isErrorResponse = !responseStringBuilder.StartsWith("+OK");
                            }
                        }
                    }

                    // An error reply is a single line, so once it has ended and nothing is
                    // pending, the loop stops rather than waiting for a dot line that does not
                    // follow.
                    if (isErrorResponse && responseBuffer.IsEndOfLine && client.Available == 0)
                    {
                        break;
                    }
                }

                // The text is returned in every case, also after a timeout; callers decide by
                // checking for +OK and the terminator.
                string response = responseStringBuilder.ToString();
                if (responseBuffer.IsEndOfExtendedResponse && !isErrorResponse)
                    Logger.LogVerbose("Finished receiving an extended response for mailbox " + username + " on server " + server + ".");
                else if (isErrorResponse)
                    Logger.LogError("Error while retrieving message from mailbox " + username + " on server " + server + ". Response from POP3 server: " + response);
                else
                    Logger.LogError("Error while retrieving message from mailbox " + username + " on server " + server + ". The operation timed out before a valid end-of-message was received.");

                return response;
            }
            catch (SocketException ex)
            {
                Logger.LogError(string.Format("SocketException for mailbox {0} on server {1}. Details: {2}", username, server, ex));
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                Logger.LogError(string.Format("IOException for mailbox {0} on server {1}. Details: {2}", username, server, ex));
                throw new Pop3Exception("An error occurred while communicating with the POP3 server. " + ex.Message, ex);
            }
            finally
            {
                // The writer is flushed and closed even when the read failed, so the file keeps
                // what was received; the caller's using block also disposes the FileStream.
                if (messageStreamWriter != null)
                {
                    messageStreamWriter.Flush();
                    messageStreamWriter.Close();
                    Logger.LogVerbose("Temporary file " + messageStreamWriter.FileName + " successfully flushed and closed.");
                }
            }
        }

        /// <summary>
        ///  Gets the number of bytes at the end of the data that begin a UTF-8 character whose other bytes are not read yet.
        /// </summary>
        private static int GetCutCharacterLength(byte[] buffer, int count, Encoding encoding)
        {
            // Only UTF-8 characters are carried across reads here; other encodings carry nothing.
            if (!(encoding is UTF8Encoding))
                return 0;

            // Looks back at most three bytes, stepping past continuation bytes (10xxxxxx). E.g.
            // data ending F0 9F 98 has two continuation bytes and then the lead F0, which needs
            // four bytes but sits at distance 3, so 3 bytes are carried. Data ending C3 A9 has the
            // lead C3, which needs two bytes and sits at distance 2, so the character is whole and
            // 0 is returned.
            for (int length = 1; length <= 3 && length <= count; length++)
            {
                byte value = buffer[count - length];
                // A lead byte: 110xxxxx begins a character of two bytes, 1110xxxx one of three and 11110xxx one of four.
                if (value >= 0xC0)
                    return length < (value >= 0xF0 ? 4 : value >= 0xE0 ? 3 : 2) ? length : 0;
                // An ASCII byte ends the data with a whole character.
                if (value < 0x80)
                    return 0;
            }

            // Three continuation bytes with no lead byte within reach, or too little data, carry
            // nothing.
            return 0;
        }

        /// <summary>
        ///  Extracts raw headers from a full set of extended response lines returned by the server for a TOP or RETR command.
        /// </summary>
        private static string ExtractRawHeaders(string response)
        {
            // The first terminator must be the last five characters; a reply that has the sequence
            // earlier, or lacks it, gives null and the caller retries.
            int headerEndIndex = response.IndexOf(ExtendedResponseTerminationSequence);
            if (headerEndIndex >= 0 && headerEndIndex == response.Length - ExtendedResponseTerminationSequence.Length)
            {
                int firstLineEndIndex = response.IndexOf(CrLfTerminationSequence);

                string headers;
                // Worked case: "+OK\r\nSubject: x\r\n\r\n.\r\n" has 22 characters with the first
                // CRLF at 3, so the text from index 5 with length 22-3-2-5=12 is "Subject: x\r\n";
                // the blank line's CRLF is taken up by the terminator.
                if (firstLineEndIndex >= 0 && firstLineEndIndex + CrLfTerminationSequence.Length + 
                                          ExtendedResponseTerminationSequence.Length < response.Length)
                {
                    headers = response.Substring(firstLineEndIndex + CrLfTerminationSequence.Length,
                        response.Length - firstLineEndIndex - CrLfTerminationSequence.Length - ExtendedResponseTerminationSequence.Length);
                }
                else
                {
                    // When nothing lies between the status line and the terminator, everything
                    // before the terminator is returned, status line included; e.g. "+OK\r\n.\r\n"
                    // gives "+OK".
                    headers = response.Substring(0, headerEndIndex);
                }

                return headers;
            }

            return null;
        }

        #endregion

    }
}
