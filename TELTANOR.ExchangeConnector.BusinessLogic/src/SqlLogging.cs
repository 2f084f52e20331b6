using System;
using System.Data;
using System.Data.SqlClient;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	internal static class SqlLogging
	{
		public static void AddPop3DownloadLog(string serverName, string mailboxName, string command, string response)
		{
			string serverResponse;
			// TOP and RETR replies carry the message body, so only the status line up to the first
			// CRLF is logged; other replies are logged whole.
			if ((command.StartsWith("TOP") || command.StartsWith("RETR")) && response.IndexOf("\r\n") > -1)
				serverResponse = response.Substring(0, response.IndexOf("\r\n"));
			else
				serverResponse = response;

			// The password is masked before it reaches the log; any command starting with PASS is
			// replaced entirely.
			if (command.StartsWith("PASS"))
				command = "PASS ********";

			// A null mailbox name is sent as an empty string rather than a database null.
			if (mailboxName == null)
				mailboxName = string.Empty;

			// add download log to SQL
			SqlConnection sqlConnection = new SqlConnection(Configuration.SqlConnectionString);
			SqlCommand sqlCommand = new SqlCommand("dbo.AddPop3DownloadLog", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parameter = sqlCommand.Parameters.Add("@ServerName", SqlDbType.VarChar, 200);
			parameter.Value = serverName;

			parameter = sqlCommand.Parameters.Add("@MailboxName", SqlDbType.VarChar, 100);
			parameter.Value = mailboxName;

			parameter = sqlCommand.Parameters.Add("@Command", SqlDbType.VarChar, 100);
			parameter.Value = command;

			// The response column allows 4000 characters; a null response is stored as a database
			// null.
			parameter = sqlCommand.Parameters.Add("@Response", SqlDbType.VarChar, 4000);
			if (serverResponse == null)
				parameter.Value = DBNull.Value;
			else
				parameter.Value = serverResponse;

			// Failures to log are reported but swallowed so that a logging outage never stops
			// downloading or delivery.
			try
			{
				sqlConnection.Open();
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			catch (InvalidOperationException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			finally
			{
				// Closing in finally returns the connection even when Open or the insert failed.
				sqlConnection.Close();
			}
		}

		public static void AddSmtpDeliveryLog(string exchangeServer, string command, string response)
		{
			// add smtp log to SQL
			SqlConnection sqlConnection = new SqlConnection(Configuration.SqlConnectionString);
			SqlCommand sqlCommand = new SqlCommand("dbo.AddSmtpDeliveryLog", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parameter = sqlCommand.Parameters.Add("@ExchangeServer", SqlDbType.VarChar, 100);
			parameter.Value = exchangeServer;

			parameter = sqlCommand.Parameters.Add("@Command", SqlDbType.VarChar, 100);
			parameter.Value = command;

			// Unlike the POP3 log, SMTP responses are sent whole into a 100-character parameter.
			parameter = sqlCommand.Parameters.Add("@Response", SqlDbType.VarChar, 100);
			if (response == null)
				parameter.Value = DBNull.Value;
			else
				parameter.Value = response;

			try
			{
				sqlConnection.Open();
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			catch (InvalidOperationException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			finally
			{
				sqlConnection.Close();
			}
		}

		/// <summary>
		/// Records a file delivered to a folder; same report-and-continue rule for database errors
		/// as the other log methods.
		/// </summary>
		public static void AddFolderDeliveryLog(string fileName)
		{
			SqlConnection sqlConnection = new SqlConnection(Configuration.SqlConnectionString);
			SqlCommand sqlCommand = new SqlCommand("dbo.AddFolderDeliveryLog", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parameter = sqlCommand.Parameters.Add("@FileName", SqlDbType.VarChar, 1000);
			parameter.Value = fileName;

			try
			{
				sqlConnection.Open();
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			catch (InvalidOperationException ex)
			{
				// error logging to SQL, we report it but we do not stop the rest of the processing
				ErrorReporting.ReportLoggingFailure(ex);
			}
			finally
			{
				sqlConnection.Close();
			}
		}
	}
}
