using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// A collection for exchange recipients, which keeps track of whether the page size (100 at the moment) has been reached.
	/// </summary>
	public class ExchangeRecipientCollection : Collection<IExchangeRecipient>
	{
		private bool pageSizeReached;

		public bool PageSizeReached
		{
			get { return pageSizeReached; }
			set { pageSizeReached = value; }
		}

		public void AddRange(IEnumerable<IExchangeRecipient> collection)
		{
			// The items are appended only when the underlying store is a List, which it is for the
			// default constructor.
			List<IExchangeRecipient> items = Items as List<IExchangeRecipient>;
			if (items != null)
			{
				items.AddRange(collection);
			}
		}

		public bool Contains(string name)
		{
			foreach (IExchangeRecipient recipient in this)
			{
				if (recipient.Name == name)
				{
					return true;
				}
			}
			return false;
		}

		public void Remove(string name)
		{
			foreach (IExchangeRecipient recipient in this)
			{
				if (recipient.Name == name)
				{
					// Only the first recipient with that name is removed; the loop stops at once
					// since the collection has just changed.
					Remove(recipient);
					break;
				}
			}
		}
	}

	/// <summary>
	/// An Exchange recipient.
	/// </summary>
	public class ExchangeRecipient : IExchangeRecipient
	{
		private string name;
		private string emailAddress;
		private bool isPublicFolder;

		public ExchangeRecipient()
		{
		}

		public ExchangeRecipient(string name, string emailAddress, bool isPublicFolder)
		{
			this.name = name;
			this.emailAddress = emailAddress;
			this.isPublicFolder = isPublicFolder;
		}

		/// <summary>
		/// Gets the name of the recipient.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets the e-mail address of the recipient.
		/// </summary>
		/// <value>The e-mail address.</value>
		public string EmailAddress
		{
			get
			{
				// A missing address is looked up in the directory on first read and cached; the
				// lookup can throw SmtpException.
				if (emailAddress == null && name != null)
				{
					emailAddress = ExchangeServer.GetDefaultEmailAddress(name);
				}
				return emailAddress;
			}
			set { emailAddress = value; }
		}

		public bool IsPublicFolder
		{
			get { return isPublicFolder; }
			set { isPublicFolder = value; }
		}
	}
}
