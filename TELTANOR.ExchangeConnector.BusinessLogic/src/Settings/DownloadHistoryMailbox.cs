/*
 * Download history, serialised to XML, recording which messages have been fetched from which
 * mailbox. Mailboxes are keyed by the pair of name and server name, and messages within a mailbox
 * by message id. Both collections are backed by a ConcurrentDictionary, and positional members
 * work by walking the dictionary's enumeration order, so an index is not stable once entries are
 * added or removed. Message dates are written to XML as UTC text and read back as local time.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
    public class DownloadHistoryMailbox
    {
        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances.
        /// </summary>
        public DownloadHistoryMailbox()
        {
        }

        public DownloadHistoryMailbox(string name, string serverName)
        {
            Name = name;
            ServerName = serverName;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("serverName")]
        public string ServerName { get; set; }

        /// <summary>
        /// The property is get-only. XmlSerializer fills the existing collection through its Add
        /// method and int indexer, which DownloadHistoryMessageCollection provides.
        /// </summary>
        [XmlArray("messages")]
        [XmlArrayItem("message")]
        public DownloadHistoryMessageCollection Messages { get; } = new DownloadHistoryMessageCollection();
    }

    public class DownloadHistoryMailboxCollection : ICollection, IList<DownloadHistoryMailbox>
    {
        /// <summary>
        /// Tuple keys compare by value, so two mailboxes match only when both the name and the
        /// server name are equal under ordinal, case-sensitive comparison.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, string>, DownloadHistoryMailbox> mailboxes = new ConcurrentDictionary<Tuple<string, string>, DownloadHistoryMailbox>();

        /// <summary>
        /// Get-or-create: reading an unknown pair adds an empty mailbox and returns it.
        /// RemoveEmptyMailboxes can later drop entries that were created only by a lookup.
        /// </summary>
        public DownloadHistoryMailbox this[string mailboxName, string serverName]
        {
            get
            {
                Tuple<string, string> index = new Tuple<string, string>(mailboxName, serverName);
                DownloadHistoryMailbox mailbox;
                // The TryGetValue fast path avoids allocating a mailbox when one exists. If two
                // threads miss at once, GetOrAdd gives both the instance stored first.
                if (!mailboxes.TryGetValue(index, out mailbox))
                {
                    mailbox = mailboxes.GetOrAdd(index, new DownloadHistoryMailbox(mailboxName, serverName));
                }

                return mailbox;
            }
        }

        /// <summary>
        /// Position follows dictionary enumeration order. An index past the end returns null rather
        /// than throwing.
        /// </summary>
        public DownloadHistoryMailbox this[int index]
        {
            get
            {
                DownloadHistoryMailbox mailbox = mailboxes.Values.ElementAtOrDefault(index);
                return mailbox;
            }
        }

        /// <summary>
        /// The query is enumerated while entries are being removed. ConcurrentDictionary allows
        /// this, and an entry already removed is skipped by TryRemove.
        /// </summary>
        public void RemoveEmptyMailboxes()
        {
            IEnumerable<Tuple<string, string>> indicesToRemove = 
                 mailboxes.Where(m => m.Value.Messages.Count == 0).Select(m => m.Key);

            foreach (Tuple<string, string> index in indicesToRemove)
            {
                mailboxes.TryRemove(index, out _);    
            }
        }

        #region IList<DownloadHistoryMailbox> Members

        /// <summary>
        /// Read-only through IList; assigning by position throws.
        /// </summary>
        DownloadHistoryMailbox IList<DownloadHistoryMailbox>.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the position of the matching name and server key in the current key order, or -1
        /// when the key is absent.
        /// </summary>
        int IList<DownloadHistoryMailbox>.IndexOf(DownloadHistoryMailbox mailbox)
        {
            Tuple<string, string> index = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);

            int count = 0;
            foreach (Tuple<string, string> key in mailboxes.Keys)
            {
                if (key.Equals(index))
                {
                    return count;
                }

                count++;
            }

            return -1;
        }

        /// <summary>
        /// The index is ignored; the mailbox is added under its key, and nothing happens if that
        /// key already exists.
        /// </summary>
        void IList<DownloadHistoryMailbox>.Insert(int index, DownloadHistoryMailbox mailbox)
        {
            Tuple<string, string> mailboxIndex = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
            mailboxes.TryAdd(mailboxIndex, mailbox);
        }

        /// <summary>
        /// ElementAt throws for an out-of-range index. Otherwise the key found at that position is
        /// removed.
        /// </summary>
        void IList<DownloadHistoryMailbox>.RemoveAt(int index)
        {
             var mailboxIndex = mailboxes.Keys.ElementAt(index);
             mailboxes.TryRemove(mailboxIndex, out _);
        }

        #endregion

        #region ICollection<DownloadHistoryMailbox> Members

        public bool IsReadOnly => false;

        /// <summary>
        /// A mailbox whose name and server pair is already present is ignored, and the existing
        /// instance is kept.
        /// </summary>
        public void Add(DownloadHistoryMailbox mailbox)
        {
            Tuple<string, string> index = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
            mailboxes.TryAdd(index, mailbox);
        }

        public void Clear()
        {
            mailboxes.Clear();
        }

        public void CopyTo(DownloadHistoryMailbox[] array, int arrayIndex)
        {
            mailboxes.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(DownloadHistoryMailbox mailbox)
        {
            Tuple<string, string> index = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
            return mailboxes.TryRemove(index, out _);
        }

        #endregion
        #region ICollection Members

        public int Count => mailboxes.Count;

        public object SyncRoot => ((ICollection) mailboxes).SyncRoot;

        public bool IsSynchronized => ((ICollection) mailboxes).IsSynchronized;

        /// <summary>
        /// Matches by key alone, so a different instance with the same name and server counts as
        /// contained.
        /// </summary>
        public bool Contains(DownloadHistoryMailbox mailbox)
        {
            Tuple<string, string> index = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
            return mailboxes.ContainsKey(index);
        }

        /// <summary>
        /// The cast requires a DownloadHistoryMailbox[] array; any other array type throws
        /// InvalidCastException.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            CopyTo((DownloadHistoryMailbox[]) array, index);
        }

        #endregion

        #region IEnumerable<DownloadHistoryMailbox> Members

        public IEnumerator<DownloadHistoryMailbox> GetEnumerator()
        {
            return mailboxes.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    public class DownloadHistoryMessageCollection : ICollection
    {
        private readonly ConcurrentDictionary<string, DownloadHistoryMessage> messages = new ConcurrentDictionary<string, DownloadHistoryMessage>();

        /// <summary>
        /// Unlike the mailbox indexer, a missing id returns null and adds nothing.
        /// </summary>
        public DownloadHistoryMessage this[string messageId]
        {
            get
            {
                if (messages.TryGetValue(messageId, out DownloadHistoryMessage message))
                {
                    return message;
                }

                return null;
            }
        }

        public DownloadHistoryMessage this[int index]
        {
            get
            {
                DownloadHistoryMessage message = messages.Values.ElementAtOrDefault(index);
                return message;
            }
        }

        /// <summary>
        /// A duplicate message id is ignored, and the first entry stays.
        /// </summary>
        public void Add(DownloadHistoryMessage message)
        {
            messages.TryAdd(message.MessageId, message);
        }

        public void Add(string messageId, DateTime downloadDate)
        {
            DownloadHistoryMessage message = new DownloadHistoryMessage(messageId, downloadDate);
            messages.TryAdd(messageId, message);
        }

        public bool Remove(string messageId)
        {
            return messages.TryRemove(messageId, out _);
        }

        public void Clear()
        {
            messages.Clear();
        }

        #region ICollection Members

        public int Count => messages.Count;

	    public object SyncRoot => ((ICollection) messages).SyncRoot;

        public bool IsSynchronized => ((ICollection) messages).IsSynchronized;

        /// <summary>
        /// Copies a snapshot of the values, so changes made concurrently after ToArray are not
        /// included.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            DownloadHistoryMessage[] messagesArray = messages.Values.ToArray();
            messagesArray.CopyTo(array, index);
        }

        #endregion
        #region IEnumerable Members

	    public IEnumerator GetEnumerator()
	    {
	        return messages.Values.GetEnumerator();
	    }

	    #endregion
    }

    [XmlType("message", Namespace = "DownloadHistory")]
    public class DownloadHistoryMessage
    {
        public DownloadHistoryMessage()
        {   
        }

        public DownloadHistoryMessage(string messageId)
        {
            MessageId = messageId;
        }

        public DownloadHistoryMessage(string messageId, DateTime downloadDate)
        {
            MessageId = messageId;
            DownloadDate = downloadDate;
        }

        [XmlAttribute("id")]
        public string MessageId { get; set; }

        /// <summary>
        /// The nullable date is kept out of XML directly and written through
        /// DownloadDateSerializable as a string attribute.
        /// </summary>
        [XmlIgnore]
        public DateTime? DownloadDate { get; set; }

        [XmlAttribute("downloadDate")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DownloadDateSerializable
        {
            get
            {
                if (DownloadDate.HasValue)
                {
                    // In Utc mode a local value is converted to UTC before formatting.
                    var stringValue = XmlConvert.ToString(DownloadDate.Value, XmlDateTimeSerializationMode.Utc);
                    return stringValue; 
                }

                // A null return means no date is written for this message.
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The text is parsed as UTC and then converted to local time, so DownloadDate
                    // holds local time in memory and UTC on disk.
                    var dateTimeValue = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
                    DownloadDate = dateTimeValue.ToLocalTime();
                }
                else
                {
                    DownloadDate = null;
                }
            }
        }
    }
}
