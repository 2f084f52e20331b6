/*
 * Stores log entries in SQL Server through three stored procedures, one each for service messages,
 * SMTP commands and POP3 commands. Each entry opens and closes its own connection, so the provider
 * holds no connection between calls and its Close does nothing. The Write methods do no level
 * filtering of their own; they rely on Logger checking LogLevel before calling them. A
 * SqlException or InvalidOperationException during a write is reported through Logger and an email
 * notification. A per-thread flag stops that report from looping back into this provider.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
	class SqlLoggingProvider : ILoggingProvider
	{
        private readonly string sqlConnectionString;

        /// <summary>
        /// Per-thread reentrancy guard. Logger.LogException sends the error to every provider, this
        /// one included. If that write fails too, the nested LogException sees the flag set and
        /// returns, so there is no endless recursion.
        /// </summary>
        [ThreadStatic]
        private static bool isLoggingException;

        public SqlLoggingProvider(LogLevel logLevel, string sqlConnectionString)
        {
            LogLevel = logLevel;
            this.sqlConnectionString = sqlConnectionString;
        }

		private void AddPop3CommandLog(string serverName, string mailboxName, string command, string response, LogLevel logLevel)
		{
			string logResponse;

			// For TOP and RETR, only the first line of a multi-line response is stored. For
			// example, "+OK 120 octets\r\nReceived: ..." is stored as "+OK 120 octets", without
			// the message content that follows.
			if ((command.StartsWith("TOP") || command.StartsWith("RETR")) && (response != null) && (response.IndexOf("\r\n") > -1))
			{
				logResponse = response.Substring(0, response.IndexOf("\r\n"));
			}
			else
			{
				logResponse = response;
			}

			// Any PASS command is replaced by a masked form, so the password text is never written
			// to the database.
			if (command.StartsWith("PASS"))
			{
				command = "PASS ********";
			}

			// A null mailbox name becomes an empty string before it is sent to the procedure.
			if (mailboxName == null)
			{
				mailboxName = String.Empty;
			}

			using (SqlConnection cn = new SqlConnection(sqlConnectionString))
			{
				SqlCommand cmd = new SqlCommand("dbo.AddPop3CommandLog", cn);
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter pop3CommandLogIdParameter = cmd.Parameters.Add("@Pop3CommandLogId", SqlDbType.UniqueIdentifier);
				pop3CommandLogIdParameter.Direction = ParameterDirection.Output;
				SqlParameter logDateTimeParameter = cmd.Parameters.Add("@LogDateTime", SqlDbType.DateTime);
				logDateTimeParameter.Value = DateTime.UtcNow;
				SqlParameter logLevelParameter = cmd.Parameters.Add("@LogLevel", SqlDbType.TinyInt);
				// The enum value itself is passed as the TinyInt parameter.
				logLevelParameter.Value = logLevel;
				SqlParameter serverNameParameter = cmd.Parameters.Add("@ServerName", SqlDbType.VarChar, 200);
				serverNameParameter.Value = serverName;
				SqlParameter mailboxNameParameter = cmd.Parameters.Add("@MailboxName", SqlDbType.VarChar, 100);
				mailboxNameParameter.Value = mailboxName;
				SqlParameter commandParameter = cmd.Parameters.Add("@Command", SqlDbType.VarChar, 100);
				commandParameter.Value = command;
				// A size of -1 declares varchar(max), so the trimmed POP3 response has no declared
				// length limit.
				SqlParameter responseParameter = cmd.Parameters.Add("@Response", SqlDbType.VarChar, -1);
				// A null response is sent as DBNull so that the column receives SQL NULL.
				if (logResponse == null)
				{
					responseParameter.Value = DBNull.Value;
				}
				else
				{
					responseParameter.Value = logResponse;
				}

				try
				{
                    cn.Open();
					cmd.ExecuteNonQuery();
				}
			    catch (SqlException ex)
			    {
			        LogException(ex);
			    }
                catch (InvalidOperationException ex)
                {
                    LogException(ex);
                }
                finally
				{
					// Close in finally runs whether the open, the execute or neither fails; the
					// using block then disposes the connection.
					cn.Close();
				}
			}
		}

		private void AddSmtpCommandLog(string exchangeServer, string command, string response, LogLevel logLevel)
		{
			using (SqlConnection cn = new SqlConnection(sqlConnectionString))
			{
				SqlCommand cmd = new SqlCommand("dbo.AddSmtpCommandLog", cn);
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter smtpCommandLogIdParameter = cmd.Parameters.Add("@SmtpCommandLogId", SqlDbType.UniqueIdentifier);
				smtpCommandLogIdParameter.Direction = ParameterDirection.Output;
				SqlParameter logDateTimeParameter = cmd.Parameters.Add("@LogDateTime", SqlDbType.DateTime);
				logDateTimeParameter.Value = DateTime.UtcNow;
				SqlParameter logLevelParameter = cmd.Parameters.Add("@LogLevel", SqlDbType.TinyInt);
				logLevelParameter.Value = logLevel;
				SqlParameter exchangeServerParameter = cmd.Parameters.Add("@ExchangeServer", SqlDbType.VarChar, 100);
				exchangeServerParameter.Value = exchangeServer;
				SqlParameter commandParameter = cmd.Parameters.Add("@Command", SqlDbType.VarChar, 100);
				commandParameter.Value = command;
				// Unlike the POP3 path, the SMTP response parameter is declared with size 100 and
				// is stored without any first-line trimming.
				SqlParameter responseParameter = cmd.Parameters.Add("@Response", SqlDbType.VarChar, 100);
				if (response == null)
				{
					responseParameter.Value = DBNull.Value;
				}
				else
				{
					responseParameter.Value = response;
				}

				try
				{
                    cn.Open();
					cmd.ExecuteNonQuery();
				}
                catch (SqlException ex)
                {
                    LogException(ex);
                }
                catch (InvalidOperationException ex)
                {
                    LogException(ex);
                }
                finally
				{
					cn.Close();
				}
			}
		}

		private void AddServiceLog(string message, LogLevel logLevel)
		{
			using (SqlConnection cn = new SqlConnection(sqlConnectionString))
			{
				SqlCommand cmd = new SqlCommand("dbo.AddServiceLog", cn);
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter serviceLogIdParameter = cmd.Parameters.Add("@ServiceLogId", SqlDbType.UniqueIdentifier);
				serviceLogIdParameter.Direction = ParameterDirection.Output;
				SqlParameter logDateTimeParameter = cmd.Parameters.Add("@LogDateTime", SqlDbType.DateTime);
				logDateTimeParameter.Value = DateTime.UtcNow;
				SqlParameter logLevelParameter = cmd.Parameters.Add("@LogLevel", SqlDbType.TinyInt);
				logLevelParameter.Value = logLevel;
				SqlParameter logMessageParameter = cmd.Parameters.Add("@LogMessage", SqlDbType.VarChar, -1);
				logMessageParameter.Value = message;

				try
				{
                    cn.Open();
					cmd.ExecuteNonQuery();
				}
                catch (SqlException ex)
                {
                    LogException(ex);
                }
                catch (InvalidOperationException ex)
                {
                    LogException(ex);
                }
                finally
				{
					cn.Close();
				}
			}
		}

	    /// <summary>
	    /// Sends a database failure to the log and emails a notification. The flag is set before
	    /// either call so that a reentrant failure on this thread returns at once. It is reset in
	    /// finally so that later, unrelated failures on the thread are reported again.
	    /// </summary>
	    private static void LogException(Exception ex)
	    {
            if (isLoggingException)
            {
                return;
            }

            isLoggingException = true;
            try
            {
                Logger.LogException(Resources.SqlLoggingErrorMessage, ex);
	            var notification = new EmailNotification(Resources.SqlLoggingErrorEmailSubject,
                    Resources.SqlLoggingErrorMessage, ex);
                notification.Send();
            }
            finally
            {
                isLoggingException = false;
            }
	    }

	    #region ILoggingProvider Members

	    /// <summary>
	    /// Read-only after construction; Logger compares it against each message's level.
	    /// </summary>
	    public LogLevel LogLevel { get; }

	    public void Write(string message, LogLevel logLevel)
		{
			AddServiceLog(message, logLevel);
		}

		public void WriteSmtpCommand(string serverName, string command, string response, LogLevel logLevel)
		{
			AddSmtpCommandLog(serverName, command, response, logLevel);
		}

		public void WritePop3Command(string serverName, string mailbox, string command, string response, LogLevel logLevel)
		{
			AddPop3CommandLog(serverName, mailbox, command, response, logLevel);
		}

		public void Close()
		{
		}

		#endregion
	}
}
