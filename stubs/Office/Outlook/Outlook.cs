// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook): the interfaces of the Outlook
// objects that add-ins are handed (application, session, address book, folders, windows, selection, items), with
// the members add-ins call. As in the real assembly, an item's or window's events are on its *Events_10_Event
// interface.
namespace Microsoft.Office.Interop.Outlook
{
	#region Application and session

	public interface _Application
	{
		NameSpace Session { get; }
	}

	/// <summary>Outlook itself.</summary>
	public interface Application : _Application
	{
	}

	/// <summary>The MAPI session: the address book and its entries.</summary>
	public interface NameSpace
	{
		AddressLists AddressLists { get; }

		AddressEntry GetAddressEntryFromID(string ID);
	}

	/// <summary>The address books, by name or by 1-based index.</summary>
	public interface AddressLists
	{
		AddressList this[object Index] { get; }
	}

	/// <summary>One address book.</summary>
	public interface AddressList
	{
		/// <summary>The contacts folder the address book shows, or null when it shows none.</summary>
		MAPIFolder GetContactsFolder();
	}

	/// <summary>One address book entry.</summary>
	public interface AddressEntry
	{
		/// <summary>The contact the entry was made from, or null.</summary>
		ContactItem GetContact();

		/// <summary>The Exchange user the entry stands for, or null.</summary>
		ExchangeUser GetExchangeUser();
	}

	/// <summary>A directory (Exchange) user.</summary>
	public interface ExchangeUser
	{
		string PrimarySmtpAddress { get; }

		string BusinessTelephoneNumber { get; }

		string MobileTelephoneNumber { get; }
	}

	/// <summary>A folder.</summary>
	public interface MAPIFolder
	{
		Items Items { get; }
	}

	/// <summary>The items of a folder.</summary>
	public interface Items
	{
		/// <summary>The first item matching a filter such as <c>[Email1Address] = "a@b" Or [Email2Address] = "a@b"</c>, or null.</summary>
		object Find(string Filter);
	}

	#endregion

	#region Windows

	public delegate void InspectorEvents_10_CloseEventHandler();

	public delegate void ExplorerEvents_10_CloseEventHandler();

	public interface _Inspector
	{
		/// <summary>The item the window shows.</summary>
		object CurrentItem { get; }
	}

	public interface InspectorEvents_10_Event
	{
		event InspectorEvents_10_CloseEventHandler Close;
	}

	/// <summary>A window showing one item.</summary>
	public interface Inspector : _Inspector, InspectorEvents_10_Event
	{
	}

	public interface _Explorer
	{
		/// <summary>The items selected in the window's list.</summary>
		Selection Selection { get; }
	}

	public interface ExplorerEvents_10_Event
	{
		event ExplorerEvents_10_CloseEventHandler Close;
	}

	/// <summary>A window showing a folder.</summary>
	public interface Explorer : _Explorer, ExplorerEvents_10_Event
	{
	}

	/// <summary>Selected items, by 1-based index.</summary>
	public interface Selection
	{
		int Count { get; }

		object this[object Index] { get; }
	}

	#endregion

	#region Items

	public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

	public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

	/// <summary>The events every item raises.</summary>
	public interface ItemEvents_10_Event
	{
		/// <summary>Raised with the property's name when one of the item's properties changed.</summary>
		event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

		/// <summary>Raised when the item's window closes.</summary>
		event ItemEvents_10_CloseEventHandler Close;
	}

	public interface _ContactItem
	{
		string Email1Address { get; set; }

		string Email2Address { get; set; }

		string Email3Address { get; set; }

		string BusinessTelephoneNumber { get; set; }

		string HomeTelephoneNumber { get; set; }

		string MobileTelephoneNumber { get; set; }

		string OtherTelephoneNumber { get; set; }

		string Business2TelephoneNumber { get; set; }

		string Home2TelephoneNumber { get; set; }

		string BusinessFaxNumber { get; set; }

		string HomeFaxNumber { get; set; }
	}

	/// <summary>A contact.</summary>
	public interface ContactItem : _ContactItem, ItemEvents_10_Event
	{
	}

	public interface _MailItem
	{
		string MessageClass { get; set; }

		string Body { get; set; }
	}

	/// <summary>A mail message (also a voicemail, by its message class).</summary>
	public interface MailItem : _MailItem, ItemEvents_10_Event
	{
	}

	#endregion
}
