// In-memory Outlook objects that a program playing Outlook (an example or a test) creates and hands to an add-in, in
// place of the COM objects Outlook hands out: a session with a Contacts folder and address entries, inspector and
// explorer windows, contacts that raise PropertyChange when a property is set, and mail items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
	#region Application and session

	/// <summary>Outlook with one session.</summary>
	public class InMemoryApplication : Application
	{
		public InMemoryApplication()
		{
			Session = new InMemoryNameSpace();
		}

		public InMemoryNameSpace InMemorySession { get { return (InMemoryNameSpace)Session; } }

		public NameSpace Session { get; }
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

	public class InMemoryExchangeUser : ExchangeUser
	{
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

	#endregion

	#region Windows

	/// <summary>A window showing one item.</summary>
	public class InMemoryInspector : Inspector
	{
		public InMemoryInspector(object currentItem)
		{
			CurrentItem = currentItem;
		}

		public object CurrentItem { get; }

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

		/// <summary>Stores a property's value and raises PropertyChange when the value changed.</summary>
		protected void Set(ref string field, string value, string name)
		{
			if (field != value)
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
	}

	#endregion
}
