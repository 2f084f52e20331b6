/*
 * Declares a POP3 session contract: opening and closing, login, counting and listing messages, and
 * fetching or deleting a given message.
 */
using System;
using System.Net.Sockets;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public interface IPop3Connection
	{
		bool IsAPopSupported
		{
			get;
		}
		bool IsOpen
		{
			get;
		}

		void Open();
		void Close();
		void DeleteMessage(Pop3MailMessage message);
		void GetMessageData(Pop3MailMessage message);
		/// <summary>
		/// APOP use is passed in per call, separately from IsAPopSupported.
		/// </summary>
		bool Login(String userName, String password, bool isAPopSupported);
		int GetMessageCount();
		Pop3MailMessage[] GetMessageList();
	}
}
