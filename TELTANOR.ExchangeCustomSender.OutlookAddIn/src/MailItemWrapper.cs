/*
 * Exposes an Outlook mail message through IItemWrapper. Each address and header member reads or
 * writes a MAPI property through the item's PropertyAccessor, using the property names that
 * ItemWrapper defines. Dispose releases the COM item and clears the field, so no member can be
 * used after it.
 */
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// Wrapper for an Outlook mail message.
	/// </summary>
	public class MailItemWrapper : ItemWrapper, IItemWrapper
	{
		private MailItem item;

		public MailItemWrapper(MailItem item)
		{
			this.item = item;
		}

		/// <summary>
		/// The user who is logged on, whose addresses the headers are matched against.
		/// </summary>
		public override Recipient Recipient => Session.CurrentUser;

		public override string ForceFromAddress
		{
			get => GetStringProperty(item.PropertyAccessor, ForceFromAddressPropertyName);
			set => item.PropertyAccessor.SetProperty(ForceFromAddressPropertyName, value);
		}

		public override bool HasForceFromAddress => PropertyExists(item.PropertyAccessor, ForceFromAddressPropertyName);

		public override string InternetHeaders => GetStringProperty(item.PropertyAccessor, InternetHeadersPropertyName);

		public override bool HasInternetHeaders => PropertyExists(item.PropertyAccessor, InternetHeadersPropertyName);

		/// <summary>
		/// The SMTP address of the mailbox that received the message, or null when the item has no
		/// such property.
		/// </summary>
		public override string SentToAddress => GetStringProperty(item.PropertyAccessor, ReceivedBySmtpAddressPropertyName);

		public override string ConversationTopic => item.ConversationTopic;

		public override string ConversationIndex => item.ConversationIndex;

		protected override NameSpace Session => item.Session;

		/// <summary>
		/// Taken straight from Outlook, so a message that is still being composed reports false.
		/// </summary>
		public bool Sent => item.Sent;

		public void Save()
		{
			item.Save();
		}

		public override void Dispose()
		{
			item.SafelyReleaseComObject();
			item = null;
		}
	}
}
