/*
 * Keeps an ordered, lock-guarded list of POP3 mailboxes and raises `INotifyCollectionChanged`
 * events after changes. Each mailbox carries a `Priority`: `Add` assigns the next free number,
 * `Remove` renumbers the ones after the removed item, and `MoveUp`/`MoveDown` shift two priorities
 * and then re-sort with `Pop3MailboxComparer`. Every access to the list takes `syncRoot`, and most
 * mutators raise their event after the lock is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	public class Pop3MailboxCollection : ICollection<Pop3Mailbox>, INotifyCollectionChanged, ICloneable
	{
		[NonSerialized] private readonly object syncRoot = new object();

		private readonly List<Pop3Mailbox> pop3Mailboxes = new List<Pop3Mailbox>();

		public Pop3Mailbox this[int index]
		{
			get { lock (syncRoot) return pop3Mailboxes[index]; }
			set { lock (syncRoot) pop3Mailboxes[index] = value; }
		}

		/// <summary>
		/// Scans the whole list, so with duplicates the last match wins; null when none match.
		/// </summary>
		public Pop3Mailbox this[string serverName, string name]
		{
			get
			{
				var results = default(Pop3Mailbox);
				lock (syncRoot)
					foreach (var mailbox in pop3Mailboxes)
						if (mailbox.ServerName == serverName && mailbox.Name == name)
							results = mailbox;

				return results;
			}
		}

		/// <summary>
		/// Priorities are left as given. `mailboxes` is enumerated twice, once to add and once for
		/// the event.
		/// </summary>
		public void AddRange(IEnumerable<Pop3Mailbox> mailboxes)
		{
			lock (syncRoot)
				pop3Mailboxes.AddRange(mailboxes);

			var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, mailboxes.ToList());
			OnCollectionChanged(args);
		}

		public int IndexOf(Pop3Mailbox mailbox)
		{
			lock (syncRoot)
				return pop3Mailboxes.IndexOf(mailbox);
		}

		/// <summary>
		/// Like the indexer, this returns the last matching index, or -1.
		/// </summary>
		public int IndexOf(string serverName, string name)
		{
			var index = -1;
			lock (syncRoot)
				for (var i = 0; i < pop3Mailboxes.Count; i++)
				{
					var mailbox = pop3Mailboxes[i];
					if (mailbox.Name == name && mailbox.ServerName == serverName)
						index = i;
				}

			return index;
		}

		/// <summary>
		/// Arguments come in the order name, then server name, unlike the indexer. Only the first
		/// match is removed, and the break stops the loop before the list change is seen by the
		/// enumeration.
		/// </summary>
		public void Remove(string name, string serverName)
		{
			lock (syncRoot)
				foreach (var pop3Mailbox in pop3Mailboxes)
					if (pop3Mailbox.Name == name && pop3Mailbox.ServerName == serverName)
					{
						Remove(pop3Mailbox);
						break;
					}
		}

		/// <summary>
		/// The copy has no event subscribers and raises no events while it is filled.
		/// </summary>
		public Pop3MailboxCollection Clone()
		{
			var copy = new Pop3MailboxCollection();
			lock (syncRoot)
				foreach (var pop3Mailbox in pop3Mailboxes)
				{
					var mailboxCopy = pop3Mailbox.Clone();
					copy.pop3Mailboxes.Add(mailboxCopy);
				}

			return copy;
		}

		public void Clear()
		{
			lock (syncRoot)
				pop3Mailboxes.Clear();

			var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(args);
		}

		public void Sort()
		{
			var comparer = new Pop3MailboxComparer();
			lock (syncRoot)
				pop3Mailboxes.Sort(comparer);

			var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(e);
		}

		public void MoveUp(Pop3Mailbox mailbox)
		{
			lock (syncRoot)
			{
				var index = pop3Mailboxes.IndexOf(mailbox);
				if (index > 0)
				{
					// Example: adjacent priorities 2 (previous) and 3 (mailbox) become 3 and 2,
					// and `Sort` then reorders the list by the comparer.
					mailbox.Priority--;

					var previous = pop3Mailboxes[index - 1];
					previous.Priority++;

					// `Sort` takes the lock again, which the monitor allows on the same thread, so
					// its Reset event is raised while this lock is still held.
					Sort();
				}
			}
		}

		public void MoveDown(Pop3Mailbox mailbox)
		{
			lock (syncRoot)
			{
				var index = pop3Mailboxes.IndexOf(mailbox);
				// Has no effect on the last item or on a mailbox not found, for which IndexOf
				// returns -1.
				if (index >= 0 && index < pop3Mailboxes.Count - 1)
				{
					mailbox.Priority++;

					var next = this[index + 1];
					next.Priority--;

					Sort();
				}
			}
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			var handler = CollectionChanged;
			handler?.Invoke(this, e);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public void Add(Pop3Mailbox mailbox)
		{
			// Null is ignored silently and no event is raised.
			if (mailbox != null)
			{
				int index;
				lock (syncRoot)
				{
					// Zero means no priority has been set. Example: existing priorities 1, 2 and 5
					// give the new mailbox 6; an empty list gives 1.
					if (mailbox.Priority == 0)
					{
						if (pop3Mailboxes.Any())
							mailbox.Priority = pop3Mailboxes.Max(m => m.Priority) + 1;
						else
							mailbox.Priority = 1;
					}

					pop3Mailboxes.Add(mailbox);
					index = Count - 1;
				}

				var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, mailbox, index);
				OnCollectionChanged(args);
			}
		}

		public bool Contains(Pop3Mailbox item)
		{
			lock (syncRoot)
				return pop3Mailboxes.Contains(item);
		}

		public void CopyTo(Pop3Mailbox[] array, int arrayIndex)
		{
			lock (syncRoot)
				pop3Mailboxes.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				lock (syncRoot)
					return pop3Mailboxes.Count;
			}
		}

		public bool IsReadOnly => false;

		public bool Remove(Pop3Mailbox item)
		{
			int index;
			lock (syncRoot)
			{
				index = pop3Mailboxes.IndexOf(item);
				if (index >= 0)
				{
					pop3Mailboxes.RemoveAt(index);

					// Only the items after the removed one are renumbered, to their position plus
					// one. Example: removing index 1 from priorities [1,2,3] turns the last item's
					// 3 into 2.
					for (var i = index; i < pop3Mailboxes.Count; i++)
					{
						var mailbox = pop3Mailboxes[i];
						mailbox.Priority = i + 1;
					}
				}
			}

			if (index >= 0)
			{
				// Raises a Reset event, not a Remove event with an index.
				RaiseCollectionChanged();
				return true;
			}

			return false;
		}

		public void RaiseCollectionChanged()
		{
			var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(e);
		}

		public IEnumerator<Pop3Mailbox> GetEnumerator()
		{
			// The iterator holds the lock until enumeration ends or the enumerator is disposed, so
			// other threads block for that whole time.
			lock (syncRoot)
				foreach (var mailbox in pop3Mailboxes)
					yield return mailbox;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
