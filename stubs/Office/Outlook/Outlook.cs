// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook): the interfaces of the Outlook
// objects that add-ins are handed (application, session, address book, folders, windows, selection, items), with
// the members add-ins call. As in the real assembly, an item's or window's events are on its *Events_10_Event
// interface.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
	#region Application and session

	/// <summary>The kinds of item CreateItem makes.</summary>
	public enum OlItemType
	{
		olMailItem = 0
	}

	public interface _Application
	{
		NameSpace Session { get; }

		/// <summary>The open item windows; raises NewInspector when one opens.</summary>
		Inspectors Inspectors { get; }

		/// <summary>A new, unsaved item of that kind.</summary>
		object CreateItem(OlItemType ItemType);
	}

	/// <summary>Outlook itself.</summary>
	public interface Application : _Application
	{
	}

	/// <summary>The MAPI session: the address book and its entries.</summary>
	public interface NameSpace
	{
		/// <summary>The user who is logged on.</summary>
		Recipient CurrentUser { get; }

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

	/// <summary>A user or an addressee, with the address book entry it resolves to.</summary>
	public interface Recipient
	{
		AddressEntry AddressEntry { get; }

		/// <summary>The address (for an Exchange user, its X.500 address).</summary>
		string Address { get; }
	}

	/// <summary>A directory (Exchange) user.</summary>
	public interface ExchangeUser
	{
		/// <summary>The user's MAPI properties, such as its proxy addresses.</summary>
		PropertyAccessor PropertyAccessor { get; }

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
	public interface Items : IEnumerable
	{
		/// <summary>The first item matching a filter such as <c>[Email1Address] = "a@b" Or [Email2Address] = "a@b"</c>, or null.</summary>
		object Find(string Filter);

		/// <summary>The items matching such a filter.</summary>
		Items Restrict(string Filter);
	}

	/// <summary>
	/// An object's MAPI properties, named by schema name (<c>http://schemas.microsoft.com/mapi/proptag/0x...</c>,
	/// <c>http://schemas.microsoft.com/mapi/string/{GUID}/Name</c>).
	/// </summary>
	public interface PropertyAccessor
	{
		/// <summary>The property's value; throws when the object has no such property.</summary>
		object GetProperty(string SchemaName);

		/// <summary>An array with each named property's value, or an error code (an int) where it has none.</summary>
		object GetProperties(object SchemaNames);

		void SetProperty(string SchemaName, object Value);
	}

	#endregion

	#region Windows

	public delegate void InspectorEvents_10_CloseEventHandler();

	public delegate void ExplorerEvents_10_CloseEventHandler();

	public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

	public interface InspectorsEvents_Event
	{
		/// <summary>Raised when an item window opens, before it shows.</summary>
		event InspectorsEvents_NewInspectorEventHandler NewInspector;
	}

	/// <summary>The open item windows.</summary>
	public interface Inspectors : InspectorsEvents_Event
	{
	}

	public interface _Inspector
	{
		/// <summary>The item the window shows.</summary>
		object CurrentItem { get; }

		/// <summary>The window's menus.</summary>
		CommandBars CommandBars { get; }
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

		string Subject { get; set; }

		/// <summary>The subject without prefixes such as "RE: ".</summary>
		string ConversationTopic { get; }

		/// <summary>Hex digits; each reply adds 10 to the parent's.</summary>
		string ConversationIndex { get; }

		/// <summary>True for a sent or received message, false while it is composed.</summary>
		bool Sent { get; }

		NameSpace Session { get; }

		PropertyAccessor PropertyAccessor { get; }

		Attachments Attachments { get; }

		void Save();

		/// <summary>Opens the item in a window.</summary>
		void Display(object Modal);
	}

	/// <summary>A mail message (also a voicemail, by its message class).</summary>
	public interface MailItem : _MailItem, ItemEvents_10_Event
	{
	}

	/// <summary>A message's attachments.</summary>
	public interface Attachments
	{
		/// <summary>Attaches a file (by path) or an item.</summary>
		Attachment Add(object Source, object Type, object Position, object DisplayName);
	}

	public interface Attachment
	{
		string DisplayName { get; }
	}

	public enum OlMeetingStatus
	{
		olNonMeeting = 0,
		olMeeting = 1,
		olMeetingReceived = 3,
		olMeetingCanceled = 5,
		olMeetingReceivedAndCanceled = 7
	}

	public interface _AppointmentItem
	{
		/// <summary>Whether the appointment is a meeting, and whether it is the organizer's or an attendee's.</summary>
		OlMeetingStatus MeetingStatus { get; set; }

		/// <summary>For an occurrence of a recurring appointment, the series' appointment; else the folder.</summary>
		object Parent { get; }

		string ConversationTopic { get; }

		string ConversationIndex { get; }

		NameSpace Session { get; }

		PropertyAccessor PropertyAccessor { get; }

		void Save();
	}

	/// <summary>An appointment or meeting in a calendar.</summary>
	public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event
	{
	}

	public interface _MeetingItem
	{
		/// <summary>The calendar appointment the meeting request, response or cancellation is about.</summary>
		AppointmentItem GetAssociatedAppointment(bool AddToCalendar);

		string ConversationTopic { get; }

		string ConversationIndex { get; }

		bool Sent { get; }

		NameSpace Session { get; }

		PropertyAccessor PropertyAccessor { get; }

		void Save();
	}

	/// <summary>A meeting request, response or cancellation.</summary>
	public interface MeetingItem : _MeetingItem, ItemEvents_10_Event
	{
	}

	#endregion
}
