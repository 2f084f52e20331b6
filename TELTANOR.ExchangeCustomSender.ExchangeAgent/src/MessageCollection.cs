/*
 * Keeps a list of cached messages plus a dictionary keyed by MessageId, so that entries can be
 * found quickly by id and can also be walked in order. Every insert, remove and replace goes
 * through the overrides below, which keep both stores in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
	public class MessageCollection : Collection<Message>
	{

		private readonly Dictionary<string, Message> keyedMessages = new Dictionary<string, Message>();
			// This is used for fast lookups, but we also want to use a Collection/List so we can iterate over the items easily.

		public Message this[string messageId]
		{
			get
			{
				return keyedMessages.ContainsKey(messageId) ? keyedMessages[messageId] : null;
			}
		}

		public void PurgeMessages(DateTime oldestDateTimeToKeep)
		{
			// ToArray takes a snapshot first, because Remove changes the list and would break the
			// enumeration.
			foreach (Message m in this.Where(m => m.DateTimeCached < oldestDateTimeToKeep).ToArray())
			{
				Remove(m);
			}
		}

		#region Protected Methods

		protected override void InsertItem(int index, Message item)
		{
			// If an item with the same MessageId is already stored, the new one is dropped and the
			// first entry stays.
			if (!keyedMessages.ContainsKey(item.MessageId))
			{
				base.InsertItem(index, item);

				keyedMessages.Add(item.MessageId, item);
			}
		}

		protected override void RemoveItem(int index)
		{
			Message itemToRemove = this[index];

			keyedMessages.Remove(itemToRemove.MessageId);

			base.RemoveItem(index);
		}

		protected override void SetItem(int index, Message item)
		{
			Message itemToRemove = this[index];

			keyedMessages.Remove(itemToRemove.MessageId);

			base.SetItem(index, item);

			keyedMessages.Add(item.MessageId, item);
		}

		#endregion

	}

}
