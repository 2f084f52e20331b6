using System.Collections.Generic;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// Orders mailboxes by priority, lowest first.
	/// </summary>
	public class Pop3MailboxComparer : IComparer<Pop3Mailbox>
	{
		public int Compare(Pop3Mailbox x, Pop3Mailbox y)
		{
			return (x?.Priority ?? 0).CompareTo(y?.Priority ?? 0);
		}
	}
}
