// In-memory Outlook objects that a program playing Outlook (an example or a test) creates and hands to an add-in, in
// place of the COM objects Outlook hands out: a session with a Contacts folder and address entries, inspector and
// explorer windows, contacts that raise PropertyChange when a property is set, mail items, appointments and meeting
// items, with their MAPI properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Microsoft.Office.Core.InMemory;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
	#region Application and session

	/// <summary>Outlook with one session.</summary>
	public class InMemoryApplication : Application
	{
		public InMemoryApplication()
		{
			Session = new InMemoryNameSpace();
			Inspectors = new InMemoryInspectors();
		}

		public InMemoryNameSpace InMemorySession { get { return (InMemoryNameSpace)Session; } }

		public NameSpace Session { get; }

		public InMemoryInspectors InMemoryInspectors { get { return (InMemoryInspectors)Inspectors; } }

		public Inspectors Inspectors { get; }

		/// <summary>A new mail message of this Outlook's session; Display opens it in a window.</summary>
		public object CreateItem(OlItemType ItemType)
		{
			return new InMemoryMailItem { Application = this, Session = Session };
		}
	}

	/// <summary>A session whose address book has the "Contacts" list (the Contacts folder) and entries by ID.</summary>
	public class InMemoryNameSpace : NameSpace
	{
		private readonly InMemoryAddressLists addressLists = new InMemoryAddressLists();
		private readonly Dictionary<string, AddressEntry> addressEntries = new Dictionary<string, AddressEntry>();

		public InMemoryNameSpace()
		{
			ContactsFolder = new InMemoryFolder();
			addressLists.Add(new InMemoryAddressList("Contacts", ContactsFolder));
		}

		public InMemoryFolder ContactsFolder { get; }

		public Recipient CurrentUser { get; set; }

		public AddressLists AddressLists { get { return addressLists; } }

		/// <summary>Adds an address book entry (for a contact and/or a directory user) and returns its entry ID.</summary>
		public string AddAddressEntry(ContactItem contact, ExchangeUser exchangeUser)
		{
			string id = Guid.NewGuid().ToString("N").ToUpperInvariant();
			addressEntries.Add(id, new InMemoryAddressEntry(contact, exchangeUser));
			return id;
		}

		public AddressEntry GetAddressEntryFromID(string ID)
		{
			AddressEntry entry;
			if (!addressEntries.TryGetValue(ID, out entry))
			{
				throw new ArgumentException("No address entry has the ID " + ID + ".", nameof(ID));
			}
			return entry;
		}
	}

	public class InMemoryAddressLists : List<AddressList>, AddressLists
	{
		/// <summary>The list of that name, or at that 1-based position.</summary>
		public AddressList this[object Index]
		{
			get
			{
				if (Index is int)
				{
					return base[(int)Index - 1];
				}
				AddressList list = this.OfType<InMemoryAddressList>().FirstOrDefault(l => string.Equals(l.Name, (string)Index, StringComparison.OrdinalIgnoreCase));
				if (list == null)
				{
					throw new ArgumentException("No address list is named " + Index + ".", nameof(Index));
				}
				return list;
			}
		}
	}

	public class InMemoryAddressList : AddressList
	{
		private readonly MAPIFolder folder;

		public InMemoryAddressList(string name, MAPIFolder folder)
		{
			Name = name;
			this.folder = folder;
		}

		public string Name { get; }

		public MAPIFolder GetContactsFolder()
		{
			return folder;
		}
	}

	public class InMemoryAddressEntry : AddressEntry
	{
		private readonly ContactItem contact;
		private readonly ExchangeUser exchangeUser;

		public InMemoryAddressEntry(ContactItem contact, ExchangeUser exchangeUser)
		{
			this.contact = contact;
			this.exchangeUser = exchangeUser;
		}

		public ContactItem GetContact()
		{
			return contact;
		}

		public ExchangeUser GetExchangeUser()
		{
			return exchangeUser;
		}
	}

	public class InMemoryRecipient : Recipient
	{
		public InMemoryRecipient(AddressEntry addressEntry, string address)
		{
			AddressEntry = addressEntry;
			Address = address;
		}

		public AddressEntry AddressEntry { get; }

		public string Address { get; }
	}

	public class InMemoryExchangeUser : ExchangeUser
	{
		public PropertyAccessor PropertyAccessor { get; } = new InMemoryPropertyAccessor();

		public string PrimarySmtpAddress { get; set; }

		public string BusinessTelephoneNumber { get; set; }

		public string MobileTelephoneNumber { get; set; }
	}

	public class InMemoryFolder : MAPIFolder
	{
		public InMemoryFolder()
		{
			Items = new InMemoryItems();
		}

		public InMemoryItems InMemoryItems { get { return (InMemoryItems)Items; } }

		public Items Items { get; }
	}

	/// <summary>A folder's items. Find reads filters of <c>[Property] = "value"</c> terms joined by Or or And.</summary>
	public class InMemoryItems : List<object>, Items
	{
		private static readonly Regex TermRegex = new Regex(@"^\s*\[(\w+)\]\s*=\s*""([^""]*)""\s*$");

		public object Find(string Filter)
		{
			return this.FirstOrDefault(item => Matches(item, Filter));
		}

		public Items Restrict(string Filter)
		{
			var items = new InMemoryItems();
			items.AddRange(this.Where(item => Matches(item, Filter)));
			return items;
		}

		private static bool Matches(object item, string filter)
		{
			// Or binds looser than And, as in Outlook's filters.
			return Regex.Split(filter, @"\s+Or\s+", RegexOptions.IgnoreCase)
				.Any(alternative => Regex.Split(alternative, @"\s+And\s+", RegexOptions.IgnoreCase).All(term => TermMatches(item, term)));
		}

		private static bool TermMatches(object item, string term)
		{
			Match match = TermRegex.Match(term);
			if (!match.Success)
			{
				throw new ArgumentException("The filter term " + term + " is not of the form [Property] = \"value\".");
			}
			var property = item.GetType().GetProperty(match.Groups[1].Value);
			object value = property == null ? null : property.GetValue(item, null);
			// Outlook compares strings without regard to case.
			return value != null && string.Equals(value.ToString(), match.Groups[2].Value, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>MAPI properties by schema name.</summary>
	public class InMemoryPropertyAccessor : PropertyAccessor
	{
		/// <summary>MAPI_E_NOT_FOUND: what GetProperties gives, and GetProperty throws, for a property the object lacks.</summary>
		public const int NotFound = unchecked((int)0x8004010F);

		public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object GetProperty(string SchemaName)
		{
			object value;
			if (!Properties.TryGetValue(SchemaName, out value))
			{
				throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", NotFound);
			}
			return value;
		}

		public object GetProperties(object SchemaNames)
		{
			object value;
			return ((IEnumerable)SchemaNames).Cast<string>().Select(name => Properties.TryGetValue(name, out value) ? value : NotFound).ToArray();
		}

		public void SetProperty(string SchemaName, object Value)
		{
			Properties[SchemaName] = Value;
		}
	}

	#endregion

	#region Windows

	/// <summary>The open item windows.</summary>
	public class InMemoryInspectors : List<Inspector>, Inspectors
	{
		public event InspectorsEvents_NewInspectorEventHandler NewInspector;

		/// <summary>
		/// Opens a window on an item, with the given menus (none by default), as Outlook does when the user opens or
		/// creates an item: raises NewInspector, then shows the window until it closes.
		/// </summary>
		public InMemoryInspector Open(object item, CommandBars commandBars = null)
		{
			var inspector = new InMemoryInspector(item) { CommandBars = commandBars ?? new InMemoryCommandBars() };
			inspector.Close += () => Remove(inspector);
			NewInspector?.Invoke(inspector);
			Add(inspector);
			return inspector;
		}
	}

	/// <summary>A window showing one item.</summary>
	public class InMemoryInspector : Inspector
	{
		public InMemoryInspector(object currentItem)
		{
			CurrentItem = currentItem;
		}

		public object CurrentItem { get; }

		public CommandBars CommandBars { get; set; } = new InMemoryCommandBars();

		public event InspectorEvents_10_CloseEventHandler Close;

		/// <summary>Closes the window, as the user does.</summary>
		public void CloseWindow()
		{
			Close?.Invoke();
		}
	}

	/// <summary>A folder window with the items selected in its list.</summary>
	public class InMemoryExplorer : Explorer
	{
		public InMemoryExplorer(params object[] selectedItems)
		{
			Selection = new InMemorySelection(selectedItems);
		}

		public Selection Selection { get; set; }

		public event ExplorerEvents_10_CloseEventHandler Close;

		/// <summary>Closes the window, as the user does.</summary>
		public void CloseWindow()
		{
			Close?.Invoke();
		}
	}

	public class InMemorySelection : List<object>, Selection
	{
		public InMemorySelection(IEnumerable<object> items) : base(items)
		{
		}

		public object this[object Index]
		{
			get { return base[(int)Index - 1]; }
		}
	}

	#endregion

	#region Items

	/// <summary>The item events; Close is raised by CloseWindow, as when the user closes the item's window.</summary>
	public abstract class InMemoryItem : ItemEvents_10_Event
	{
		public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

		public event ItemEvents_10_CloseEventHandler Close;

		/// <summary>Closes the item's window; returns false when a handler cancelled.</summary>
		public bool CloseWindow()
		{
			bool cancel = false;
			Close?.Invoke(ref cancel);
			return !cancel;
		}

		public NameSpace Session { get; set; }

		public PropertyAccessor PropertyAccessor { get; } = new InMemoryPropertyAccessor();

		public string ConversationIndex { get; set; }

		/// <summary>True once Save was called.</summary>
		public bool Saved { get; private set; }

		public void Save()
		{
			Saved = true;
		}

		/// <summary>Stores a property's value and raises PropertyChange when the value changed.</summary>
		protected void Set<T>(ref T field, T value, string name)
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				PropertyChange?.Invoke(name);
			}
		}
	}

	public class InMemoryContactItem : InMemoryItem, ContactItem
	{
		private string email1Address, email2Address, email3Address;
		private string businessTelephoneNumber, homeTelephoneNumber, mobileTelephoneNumber, otherTelephoneNumber;
		private string business2TelephoneNumber, home2TelephoneNumber, businessFaxNumber, homeFaxNumber;

		public string Email1Address { get { return email1Address; } set { Set(ref email1Address, value, nameof(Email1Address)); } }

		public string Email2Address { get { return email2Address; } set { Set(ref email2Address, value, nameof(Email2Address)); } }

		public string Email3Address { get { return email3Address; } set { Set(ref email3Address, value, nameof(Email3Address)); } }

		public string BusinessTelephoneNumber { get { return businessTelephoneNumber; } set { Set(ref businessTelephoneNumber, value, nameof(BusinessTelephoneNumber)); } }

		public string HomeTelephoneNumber { get { return homeTelephoneNumber; } set { Set(ref homeTelephoneNumber, value, nameof(HomeTelephoneNumber)); } }

		public string MobileTelephoneNumber { get { return mobileTelephoneNumber; } set { Set(ref mobileTelephoneNumber, value, nameof(MobileTelephoneNumber)); } }

		public string OtherTelephoneNumber { get { return otherTelephoneNumber; } set { Set(ref otherTelephoneNumber, value, nameof(OtherTelephoneNumber)); } }

		public string Business2TelephoneNumber { get { return business2TelephoneNumber; } set { Set(ref business2TelephoneNumber, value, nameof(Business2TelephoneNumber)); } }

		public string Home2TelephoneNumber { get { return home2TelephoneNumber; } set { Set(ref home2TelephoneNumber, value, nameof(Home2TelephoneNumber)); } }

		public string BusinessFaxNumber { get { return businessFaxNumber; } set { Set(ref businessFaxNumber, value, nameof(BusinessFaxNumber)); } }

		public string HomeFaxNumber { get { return homeFaxNumber; } set { Set(ref homeFaxNumber, value, nameof(HomeFaxNumber)); } }
	}

	public class InMemoryMailItem : InMemoryItem, MailItem
	{
		private string messageClass = "IPM.Note", body;

		public string MessageClass { get { return messageClass; } set { Set(ref messageClass, value, nameof(MessageClass)); } }

		public string Body { get { return body; } set { Set(ref body, value, nameof(Body)); } }

		private string subject;

		public string Subject { get { return subject; } set { Set(ref subject, value, nameof(Subject)); } }

		/// <summary>The subject without its "RE: " and "FW: " prefixes.</summary>
		public string ConversationTopic { get { return Regex.Replace(Subject ?? string.Empty, @"^(\s*\w{2,3}:)+\s*", string.Empty); } }

		public bool Sent { get; set; }

		/// <summary>The Outlook that made the item (CreateItem); Display opens its window there.</summary>
		public InMemoryApplication Application { get; set; }

		public Attachments Attachments { get; } = new InMemoryAttachments();

		public void Display(object Modal)
		{
			if (Application == null)
			{
				throw new InvalidOperationException("The item was not made by an Outlook (CreateItem), so it has no window to open in.");
			}
			Application.InMemoryInspectors.Open(this);
		}
	}

	public class InMemoryAttachments : List<Attachment>, Attachments
	{
		/// <summary>Attaches the source (an item or a file path), named by DisplayName, else by the item's subject or the path.</summary>
		public Attachment Add(object Source, object Type, object Position, object DisplayName)
		{
			string name = DisplayName as string ?? (Source is MailItem ? ((MailItem)Source).Subject : Source.ToString());
			var attachment = new InMemoryAttachment(Source, name);
			Add(attachment);
			return attachment;
		}
	}

	public class InMemoryAttachment : Attachment
	{
		public InMemoryAttachment(object source, string displayName)
		{
			Source = source;
			DisplayName = displayName;
		}

		public object Source { get; }

		public string DisplayName { get; }
	}

	/// <summary>An appointment; raises PropertyChange when its meeting status changes.</summary>
	public class InMemoryAppointmentItem : InMemoryItem, AppointmentItem
	{
		private OlMeetingStatus meetingStatus;

		public OlMeetingStatus MeetingStatus { get { return meetingStatus; } set { Set(ref meetingStatus, value, nameof(MeetingStatus)); } }

		public object Parent { get; set; }

		public string ConversationTopic { get; set; }
	}

	/// <summary>A meeting request, response or cancellation about an appointment.</summary>
	public class InMemoryMeetingItem : InMemoryItem, MeetingItem
	{
		public AppointmentItem AssociatedAppointment { get; set; }

		public AppointmentItem GetAssociatedAppointment(bool AddToCalendar)
		{
			return AssociatedAppointment;
		}

		public string ConversationTopic { get; set; }

		public bool Sent { get; set; }
	}

	#endregion
}
