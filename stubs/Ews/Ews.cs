// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices.Data), which no registry serves, with only the
// members the out-of-office agent calls. An Exchange mailbox store can't be had either: the service's Url names a
// folder (file:///...) that plays the store, one folder per mailbox, one sub-folder per well-known folder, and
// .eml files as items. Searches, grouping and the transport-headers property are computed from those files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
	public enum ExchangeVersion { Exchange2010_SP2 }

	public enum WellKnownFolderName { SearchFolders }

	public enum SortDirection { Ascending, Descending }

	public enum AggregateType { Minimum, Maximum }

	public enum MapiPropertyType { String }

	public class ExchangeCredentials
	{
		public NetworkCredential Credential { get; private set; }

		public static implicit operator ExchangeCredentials(NetworkCredential credential)
		{
			return new ExchangeCredentials { Credential = credential };
		}
	}

	public class Mailbox
	{
		public Mailbox(string address)
		{
			Address = address;
		}

		public string Address { get; }
	}

	public class FolderId
	{
		public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
		{
			FolderName = folderName;
			Mailbox = mailbox;
		}

		public WellKnownFolderName FolderName { get; }
		public Mailbox Mailbox { get; }
	}

	public class FolderView
	{
		public FolderView(int pageSize)
		{
			PageSize = pageSize;
		}

		public int PageSize { get; }
	}

	public class ItemView
	{
		public ItemView(int pageSize)
		{
			PageSize = pageSize;
		}

		public int PageSize { get; }
		public PropertySet PropertySet { get; set; }
	}

	public abstract class PropertyDefinitionBase
	{
	}

	public class PropertyDefinition : PropertyDefinitionBase
	{
		internal PropertyDefinition(string name)
		{
			Name = name;
		}

		internal string Name { get; }
	}

	public class PropertySet : List<PropertyDefinitionBase>
	{
		public PropertySet(params PropertyDefinitionBase[] properties) : base(properties)
		{
		}
	}

	public static class ItemSchema
	{
		public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
	}

	public static class EmailMessageSchema
	{
		public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("InternetMessageId");
	}

	/// <summary>A MAPI property named by tag and type; two definitions with the same tag and type are equal.</summary>
	public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
	{
		public ExtendedPropertyDefinition(int tag, MapiPropertyType type)
		{
			Tag = tag;
			MapiType = type;
		}

		public int Tag { get; }
		public MapiPropertyType MapiType { get; }

		public override bool Equals(object obj)
		{
			return obj is ExtendedPropertyDefinition other && other.Tag == Tag && other.MapiType == MapiType;
		}

		public override int GetHashCode()
		{
			return Tag ^ (int)MapiType;
		}

		public static bool operator ==(ExtendedPropertyDefinition left, ExtendedPropertyDefinition right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(ExtendedPropertyDefinition left, ExtendedPropertyDefinition right)
		{
			return !Equals(left, right);
		}
	}

	public class ExtendedProperty
	{
		internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
		{
			PropertyDefinition = definition;
			Value = value;
		}

		public ExtendedPropertyDefinition PropertyDefinition { get; }
		public object Value { get; }
	}

	public abstract class SearchFilter
	{
		internal abstract bool Matches(Item item);

		public class IsEqualTo : SearchFilter
		{
			private readonly PropertyDefinitionBase property;
			private readonly object value;

			public IsEqualTo(PropertyDefinitionBase property, object value)
			{
				this.property = property;
				this.value = value;
			}

			internal override bool Matches(Item item)
			{
				return Equals(item.GetValue(property), value);
			}
		}
	}

	public class Grouping
	{
		public Grouping(PropertyDefinitionBase groupOn, SortDirection sortDirection, PropertyDefinitionBase aggregateOn, AggregateType aggregateType)
		{
			GroupOn = groupOn;
			SortDirection = sortDirection;
			AggregateOn = aggregateOn;
			AggregateType = aggregateType;
		}

		internal PropertyDefinitionBase GroupOn { get; }
		internal SortDirection SortDirection { get; }
		internal PropertyDefinitionBase AggregateOn { get; }
		internal AggregateType AggregateType { get; }
	}

	/// <summary>An item of the store: one .eml file.</summary>
	public class Item
	{
		private static readonly ExtendedPropertyDefinition TransportHeaders = new ExtendedPropertyDefinition(0x007D, MapiPropertyType.String);
		private readonly string headers;
		private readonly MimeMessage message;

		internal Item(string path, PropertySet properties)
		{
			string text = File.ReadAllText(path);
			int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (end < 0)
				end = text.IndexOf("\n\n", StringComparison.Ordinal);
			headers = end < 0 ? text : text.Substring(0, end + 2);
			message = MimeMessage.Load(path);
			// Only the transport-headers property is filled, with the raw header text up to the
			// first blank line; EWS returns whichever requested extended properties the item has
			// set.
			ExtendedProperties = (properties ?? new PropertySet()).OfType<ExtendedPropertyDefinition>()
				.Where(p => p == TransportHeaders).Select(p => new ExtendedProperty(p, headers)).ToList();
		}

		public IEnumerable<ExtendedProperty> ExtendedProperties { get; }

		internal object GetValue(PropertyDefinitionBase property)
		{
			if (property == EmailMessageSchema.InternetMessageId)
				return message.Headers[HeaderId.MessageId]?.Trim();
			// DateTimeReceived is taken from the message's Date header, in local time, in this
			// stub; in Exchange it is when the server received the item.
			if (property == ItemSchema.DateTimeReceived)
				return message.Date.LocalDateTime;
			// Any other property gives null here, so IsEqualTo on it matches only a null value,
			// while EWS compares the value stored on the server.
			return null;
		}
	}

	public class ItemGroup<TItem> where TItem : Item
	{
		internal ItemGroup(IEnumerable<TItem> items)
		{
			Items = items.ToList().AsReadOnly();
		}

		public IEnumerable<TItem> Items { get; }
	}

	public class GroupedFindItemsResults<TItem> : IEnumerable<ItemGroup<TItem>> where TItem : Item
	{
		private readonly List<ItemGroup<TItem>> groups;

		internal GroupedFindItemsResults(List<ItemGroup<TItem>> groups, int totalCount, bool moreAvailable)
		{
			this.groups = groups;
			TotalCount = totalCount;
			MoreAvailable = moreAvailable;
		}

		public int TotalCount { get; }
		public bool MoreAvailable { get; }

		public IEnumerator<ItemGroup<TItem>> GetEnumerator()
		{
			return groups.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>A folder of the store: a directory of .eml files.</summary>
	public class Folder
	{
		private readonly string path;

		internal Folder(string path)
		{
			this.path = path;
		}

		/// <summary>Finds the matching items, groups them on the grouping's property, orders the groups by their
		/// aggregate and returns up to the view's page size of items.</summary>
		public GroupedFindItemsResults<Item> FindItems(SearchFilter filter, ItemView view, Grouping grouping)
		{
			// Every .eml file is parsed and then filtered in memory here; EWS applies the filter
			// on the server.
			List<Item> matching = Directory.GetFiles(path, "*.eml").Select(f => new Item(f, view.PropertySet))
				.Where(filter.Matches).ToList();
			var groups = matching.GroupBy(i => i.GetValue(grouping.GroupOn)).Select(g => new
			{
				Items = g.ToList(),
				Aggregate = grouping.AggregateType == AggregateType.Maximum
					? g.Max(i => (IComparable)i.GetValue(grouping.AggregateOn))
					: g.Min(i => (IComparable)i.GetValue(grouping.AggregateOn))
			});
			groups = grouping.SortDirection == SortDirection.Descending ? groups.OrderByDescending(g => g.Aggregate) : groups.OrderBy(g => g.Aggregate);
			var page = new List<ItemGroup<Item>>();
			int taken = 0;
			foreach (var group in groups)
			{
				if (taken >= view.PageSize)
					break;
				var items = group.Items.Take(view.PageSize - taken).ToList();
				taken += items.Count;
				page.Add(new ItemGroup<Item>(items));
			}
			return new GroupedFindItemsResults<Item>(page, matching.Count, matching.Count > taken);
		}
	}

	public class FindFoldersResults
	{
		internal FindFoldersResults(IList<Folder> folders, bool moreAvailable)
		{
			Folders = new List<Folder>(folders).AsReadOnly();
			MoreAvailable = moreAvailable;
		}

		public IList<Folder> Folders { get; }
		public bool MoreAvailable { get; }
	}

	public class ExchangeService
	{
		/// <summary>
		/// The version is ignored in this stub, while EWS keeps it as the requested server version
		/// and sends it with each request.
		/// </summary>
		public ExchangeService(ExchangeVersion version)
		{
		}

		/// <summary>
		/// Stored but never read in this stub, so nothing authenticates, whereas EWS sends these
		/// credentials with each request.
		/// </summary>
		public ExchangeCredentials Credentials { get; set; }

		/// <summary>The store: a file:/// folder holding one folder per mailbox.</summary>
		public Uri Url { get; set; }

		public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
		{
			string parent = Path.Combine(Url.LocalPath, parentFolderId.Mailbox.Address, parentFolderId.FolderName.ToString());
			string[] children = Directory.Exists(parent) ? Directory.GetDirectories(parent).OrderBy(d => d).ToArray() : new string[0];
			return new FindFoldersResults(children.Take(view.PageSize).Select(d => new Folder(d)).ToList(), children.Length > view.PageSize);
		}
	}
}
