/*
 * Keeps a per-mailbox, per-message count of delivery failures, stored as XML in the application
 * settings folder and exposed as one lazily loaded instance per process. Loading and saving both
 * take the same named mutex, so two processes do not read or write the file at once; saving also
 * takes a static lock within the process. Before the file is deserialized, Upgrade rewrites files
 * whose version attribute is older than the running assembly, moving the older flat message layout
 * into mailbox elements. Failures are counted per failure method, on single messages and on whole
 * mailboxes, in concurrent dictionaries wrapped as collection types that XmlSerializer can read
 * and write.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;


namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	/// <summary>
	/// The namespace must match the default namespace passed to the serializer when loading and the
	/// xmlns written by Upgrade and SaveChanges, or the elements will not bind.
	/// </summary>
	[XmlRoot("failureHistory", Namespace = "FailureHistory")]
	public class FailureHistory
	{
		/// <summary>
		/// Name of the system-wide mutex that LoadFailureHistory and SaveChanges both wait on; any
		/// process that opens a mutex with this name shares the same lock.
		/// </summary>
		private const string MutexGuid = "{1AD0E5F3-298F-4ACF-AF80-F15152075052}";

		/// <summary>
		/// Set only after a full load in Current, or by SaveChanges when nothing has been loaded
		/// yet.
		/// </summary>
		private static FailureHistory current;
		/// <summary>
		/// Guards the lazily filled fields below and the whole of SaveChanges within this process.
		/// </summary>
		[NonSerialized] private static readonly object syncRoot = new object();
		private Version appVersion;
		private static string failureHistoryFilePath;

		public static FailureHistory Current
		{
			// Double-checked locking. LoadFailureHistory never returns null, so after the first
			// read this is non-null even when the file is missing or corrupt. The barrier makes
			// the loaded object's writes visible before the reference is published.
			get
			{
				if (current == null)
				{
					lock (syncRoot)
					{
						if (current == null)
						{
							var loadedHistory = LoadFailureHistory();
							Thread.MemoryBarrier();
							current = loadedHistory;
						}
					}
				}
				return current;
			}
		}

		[XmlArray("mailboxes")]
		[XmlArrayItem("mailbox")]
		public FailureHistoryMailboxCollection Mailboxes { get; } = new FailureHistoryMailboxCollection();

		[XmlIgnore]
		private Version AppVersion
		{
			// Holds the version read from the file after a load; once cleared by SaveChanges, it
			// falls back to the running assembly's version.
			get
			{
				if (appVersion == null)
				{
					lock (syncRoot)
					{
						if (appVersion == null)
						{
							var version = AppSettings.AssemblyVersion;
							Thread.MemoryBarrier();
							appVersion = version;
						}
					}
				}
				return appVersion;
			}
			set => appVersion = value;
		}

		[XmlAttribute("version")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string AppVersionSerializable
		{
			get => AppVersion == null ? string.Empty : AppVersion.ToString();
			set
			{
				// Null or empty input leaves the version unchanged. A string that Version cannot
				// parse throws, and XmlSerializer reports that as an InvalidOperationException,
				// which LoadFailureHistory treats as a corrupt file.
				if (!string.IsNullOrEmpty(value)) AppVersion = new Version(value);
			}
		}

		private static string FailureHistoryFilePath
		{
			get
			{
				if (failureHistoryFilePath == null)
				{
					lock (syncRoot)
					{
						if (failureHistoryFilePath == null)
						{
							// Combined once and cached for the life of the process.
							var failureHistoryFilePathLocal = Path.Combine(AppData.ApplicationSettingsFolder,
								"FailureHistory.xml");
							Thread.MemoryBarrier();
							failureHistoryFilePath = failureHistoryFilePathLocal;
						}
					}
				}
				return failureHistoryFilePath;
			}
		}

		private static string FailureHistoryFileBackupPath
		{
			get
			{
				// Exists only while SaveChanges is writing; it is deleted after a successful write
				// and restored from after a failed one.
				return FailureHistoryFilePath + ".bak";
			}
		}

		private static string UpgradeBackupFilePath
		{
			get
			{
				// The time stamp has one-second resolution, so each access can give a different
				// name.
				var fileName = $"FailureHistory-v3-{DateTime.Now:yyyyMMddHHmmss}.xml";
				var filePath = Path.Combine(AppData.ApplicationSettingsFolder, fileName);
				return filePath;
			}
		}

		private static FailureHistory LoadFailureHistory()
		{
			// Returns the deserialized history. When the file is absent, or a listed read or
			// format error occurs, it returns a new empty one; errors are logged and emailed
			// instead of thrown.
			FailureHistory failureHistory = null;

			try
			{
				using (var failureHistoryMutex = new Mutex(false, MutexGuid, out _))
				{
					// Blocks with no timeout until any other holder releases the mutex.
					failureHistoryMutex.WaitOne(Timeout.Infinite, false);
					try
					{
						AppData.EnsureFolderExists();
						if (File.Exists(FailureHistoryFilePath))
						{
							// Must run before deserialization because it rewrites the file on disk
							// into the layout the serializer expects.
							Upgrade();

							using (var stream = new FileStream(FailureHistoryFilePath, FileMode.Open, FileAccess.Read))
							using (var reader = new XmlTextReader(stream))
							{
								var serializer = new XmlSerializer(typeof(FailureHistory), "FailureHistory");
								failureHistory = (FailureHistory) serializer.Deserialize(reader);
							}
						}
					}
					finally
					{
						// Released on every path, so a file that fails to load does not leave the mutex owned.
						failureHistoryMutex.ReleaseMutex();
					}
					failureHistoryMutex.Close();
				}
			}
			catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
			{
				// XmlException, and InvalidOperationException (the way XmlSerializer reports
				// content it cannot read), are reported as a corrupt file.
				var message = Resources.CorruptFileErrorMessageFormat("failure history", FailureHistoryFilePath);
				Logger.LogException(message, ex);
				EmailNotification.Send(Resources.CriticalErrorEmailSubject, message, ex, true);
			}
			catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException ||
									   ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
			{
				// Mutex, access and IO failures are reported as read errors rather than
				// corruption.
				var message = Resources.IOFileReadErrorMessageFormat("failure history", FailureHistoryFilePath);
				Logger.LogException(message, ex);
				EmailNotification.Send(Resources.CriticalErrorEmailSubject, message, ex, true);
			}

			if (failureHistory == null)
			{
				failureHistory = new FailureHistory();
			}

			return failureHistory;
		}

		// ReSharper disable once MethodTooLong
		private static void Upgrade(XmlDocument xmlDoc, XmlElement rootElement, string parentElementName)
		{
			// Moves every message element under the old parentElementName element into
			// mailboxes/mailbox/messages, giving each one a failure element whose method is
			// parentElementName and whose count is 1.
			var parentElement = rootElement.SelectSingleNode(parentElementName);
			if (parentElement != null)
			{
				var messageNodes = parentElement.SelectNodes("message");
				if (messageNodes != null)
				{
					var mailboxesElement = xmlDoc.CreateElement("mailboxes");
					rootElement.AppendChild(mailboxesElement);

					foreach (XmlNode messageNode in messageNodes)
					{
						if (messageNode is XmlElement messageElement)
						{
							// Detached before it is possibly reattached under a mailbox. Entries
							// whose id does not split into three parts stay detached and are
							// dropped.
							parentElement.RemoveChild(messageElement);

							var idAttribute = messageElement.Attributes["id"].Value;
							// replace illegal characters
							messageElement.Attributes["id"].Value = new string(idAttribute.Where(XmlConvert.IsXmlChar).ToArray());
							
							// Example: id "abc Sales Team srv1" splits at the first and last
							// spaces into message id "abc", mailbox "Sales Team" and server
							// "srv1". The mailbox name may hold spaces, but the message id and
							// server name cannot. An id with fewer than two spaces is skipped.
							var firstSpaceIndex = idAttribute.IndexOf(' ');
							var lastSpaceIndex = idAttribute.LastIndexOf(' ');
							if (firstSpaceIndex >= 0 && lastSpaceIndex >= 0 && lastSpaceIndex > firstSpaceIndex)
							{
								var messageId = idAttribute.Substring(0, firstSpaceIndex);
								var mailboxName = idAttribute.Substring(firstSpaceIndex + 1, lastSpaceIndex - firstSpaceIndex - 1);
								var serverName = idAttribute.Substring(lastSpaceIndex + 1, idAttribute.Length - lastSpaceIndex - 1);

								// add to the appropriate mailbox element (create if not exists)
								if (!string.IsNullOrEmpty(messageId) && !string.IsNullOrEmpty(mailboxName) &&
									!string.IsNullOrEmpty(serverName))
								{
									// Reuses a mailbox with the same name and server already built
									// in this pass, so its messages are grouped together.
									var mailboxElement = mailboxesElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(
										element => element.Name == "mailbox" && element.GetAttribute("name") == mailboxName &&
												   element.GetAttribute("serverName") == serverName);
									if (mailboxElement == null)
									{
										mailboxElement = xmlDoc.CreateElement("mailbox");
										mailboxElement.SetAttribute("name", mailboxName);
										mailboxElement.SetAttribute("serverName", serverName);
										mailboxesElement.AppendChild(mailboxElement);
									}

									var messagesElement = (XmlElement) mailboxElement.SelectSingleNode("messages");
									if (messagesElement == null)
									{
										messagesElement = xmlDoc.CreateElement("messages");
										mailboxElement.AppendChild(messagesElement);
									}

									DateTime lastFailureDateTime;
									try
									{
										// The old date is read as local time and written back as
										// UTC. A date that cannot be parsed becomes the current
										// UTC time.
										lastFailureDateTime = XmlConvert.ToDateTime(messageElement.Attributes["date"].Value,
											XmlDateTimeSerializationMode.Local);
									}
									catch (FormatException)
									{
										lastFailureDateTime = DateTime.UtcNow;
									}

									// The id keeps only the message part, and the date moves onto
									// the failure element.
									messageElement.SetAttribute("id", messageId);
									messageElement.RemoveAttribute("date");

									var failureNode = xmlDoc.CreateElement("failure");
									failureNode.SetAttribute("method", parentElementName);
									failureNode.SetAttribute("count", "1");
									failureNode.SetAttribute("lastFailureDateTime",
										XmlConvert.ToString(lastFailureDateTime, XmlDateTimeSerializationMode.Utc));
									messageElement.AppendChild(failureNode);

									// If a message with this id is already in the mailbox, the
									// first entry is kept and this one, with its failure element,
									// is discarded.
									var existingMessageNode = messagesElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(
										element => element.Name == "message" && element.GetAttribute("id") == messageId);
									if (existingMessageNode == null)
									{
										messagesElement.AppendChild(messageElement);
									}
								}
							}
						}
					}
				}
				// The old parent element is removed even when it had no message children.
				rootElement.RemoveChild(parentElement);
			}
		}

		private static void Upgrade()
		{
			// Works on the raw XML because old files do not match the current serializer layout. A
			// missing or empty version attribute counts as 0.0, so such files are always upgraded.
			var xmlDoc = new XmlDocument();
			xmlDoc.Load(FailureHistoryFilePath);

			var rootElement = xmlDoc.DocumentElement;
			if (rootElement != null)
			{
				var versionAttribute = rootElement.Attributes["version"];
				var version = !string.IsNullOrEmpty(versionAttribute?.Value) 
					? new Version(versionAttribute.Value) 
					: new Version(0, 0);
				if (versionAttribute == null || versionAttribute.Value == null || version < AppSettings.AssemblyVersion)
				{
					// Only files older than major version 4 get the layout conversion and a
					// time-stamped copy of the original. For a newer file that is still older than
					// the assembly, the document is saved back as loaded.
					if (version.Major < 4)
					{
						File.Copy(FailureHistoryFilePath, UpgradeBackupFilePath);

						rootElement.SetAttribute("version", AppSettings.AssemblyVersion.ToString());
						// Once saved and read again, the elements fall in the FailureHistory
						// namespace that XmlRoot expects.
						rootElement.SetAttribute("xmlns", "FailureHistory");

						Upgrade(xmlDoc, rootElement, "smtp");
						Upgrade(xmlDoc, rootElement, "folder");
					}

					xmlDoc.Save(FailureHistoryFilePath);
				}
			}
		}

		// ReSharper disable FunctionComplexityOverflow
		public void SaveChanges()
		{
			// Writes this instance under both the static lock and the named mutex. A .bak copy is
			// kept during the write and restored if writing fails. The listed XML, IO and mutex
			// exceptions are logged and emailed instead of thrown; any other exception propagates
			// after the mutex is released.
			Logger.LogVerbose("Saving failure history...");
			lock (syncRoot)
			{
				try
				{
					using (var failureHistoryMutex = new Mutex(false, MutexGuid, out _))
					{
						failureHistoryMutex.WaitOne(Timeout.Infinite, false);

						// Saving an instance before Current was ever read makes it the shared
						// instance.
						if (current == null)
						{
							Thread.MemoryBarrier();
							current = this;
						}

						// Drops mailboxes that the string indexer created just by being looked up.
						Mailboxes.RemoveEmptyMailboxes();
						// Clearing this makes the version attribute record the running assembly's
						// version instead of the one read from the file.
						appVersion = null;

						try
						{
							if (File.Exists(FailureHistoryFilePath))
							{
								File.Copy(FailureHistoryFilePath, FailureHistoryFileBackupPath, true);
							}

							// FileMode.Create truncates the file, FileShare.Read still lets
							// readers open it, and WriteThrough asks the OS to write past its
							// cache.
							using (var stream = new FileStream(
								FailureHistoryFilePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough))
							using (var writer = new XmlTextWriter(stream, System.Text.Encoding.Unicode))
							{
								writer.IndentChar = '\t';
								writer.Indentation = 1;
								writer.Formatting = Formatting.Indented;

								var xmlns = new XmlSerializerNamespaces();
								// An empty prefix declares FailureHistory as the default namespace
								// on the root.
								xmlns.Add(string.Empty, "FailureHistory");

								var serializer = new XmlSerializer(typeof(FailureHistory));
								serializer.Serialize(writer, this, xmlns);

								writer.Flush();
								writer.Close();
							}

							try
							{
								// The backup is removed only after the new file has been written
								// completely.
								if (File.Exists(FailureHistoryFileBackupPath))
								{
									File.Delete(FailureHistoryFileBackupPath);
								}
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
								// failed to delete backup, not a fatal error, ignore
							}
						}
						catch
						{
							try
							{
								// Restores the previous contents. If no backup existed, the copy
								// fails with FileNotFoundException, an IOException, and that
								// failure is ignored.
								File.Copy(FailureHistoryFileBackupPath, FailureHistoryFilePath, true);
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
								// failed to restore backup
							}

							// The mutex is released here because the rethrow skips the release
							// below.
							failureHistoryMutex.ReleaseMutex();
							throw;
						}

						failureHistoryMutex.ReleaseMutex();
						failureHistoryMutex.Close();
					}
				}
				catch (XmlException ex)
				{
					var message = Resources.CorruptFileSavingErrorMessageFormat("failure history", FailureHistoryFilePath);
					Logger.LogException(message, ex);
					EmailNotification.Send(Resources.CriticalErrorEmailSubject, message, ex, true);
				}
				catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is InvalidOperationException ||
										   ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
				{
					// InvalidOperationException is how XmlSerializer reports objects it cannot
					// write, so it is reported as a write error.
					var message = Resources.IOFileWriteErrorMessageFormat("failure history", FailureHistoryFilePath);
					Logger.LogException(message, ex);
					EmailNotification.Send(Resources.CriticalErrorEmailSubject, message, ex, true);
				}
			}

			Logger.LogInfo("Failure history saved successfully.");
		}
		// ReSharper restore FunctionComplexityOverflow
	}


	/// <summary>
	/// One message's failures, with at most one entry per failure method.
	/// </summary>
	[XmlRoot("message", Namespace = "FailureHistory")]
	public class FailureHistoryMessage
	{
		[XmlAttribute("id")]
		public string MessageId { get; set; }

		[XmlElement("failure")]
		public FailureHistoryFailureCollection Failures { get; } = new FailureHistoryFailureCollection();
	}


	/// <summary>
	/// Messages keyed by id. The public Add and int indexer are what XmlSerializer needs to treat
	/// this collection as an XML array.
	/// </summary>
	public class FailureHistoryMessageCollection : ICollection
	{
		private readonly ConcurrentDictionary<string, FailureHistoryMessage> messages =
			new ConcurrentDictionary<string, FailureHistoryMessage>();


		public FailureHistoryMessage this[string messageId]
		{
			get
			{
				// An unknown id gives null, not an exception.
				if (messages.TryGetValue(messageId, out var message)) return message;
				return null;
			}
		}

		public FailureHistoryMessage this[int index]
		{
			get
			{
				// Position follows the dictionary's enumeration order, not insertion order; an
				// index out of range gives null.
				var messageAtIndex = messages.Values.ElementAtOrDefault(index);
				return messageAtIndex;
			}
		}

		public void Add(FailureHistoryMessage message)
		{
			// A duplicate id keeps the message already stored.
			messages.TryAdd(message.MessageId, message);
		}

		/// <summary>
		/// Records one failure and returns the new count: the first call for a message and method
		/// returns 1, the next returns 2. On repeat calls only the count changes; the stored date
		/// stays at its first value.
		/// </summary>
		public int Add(string messageId, FailureMethod failureMethod, DateTime lastFailureDateTime)
		{
			messages.TryGetValue(messageId, out var historyMessage);
			if (historyMessage == null)
			{
				// GetOrAdd keeps whichever message another thread stored first under the same id.
				historyMessage = messages.GetOrAdd(messageId, new FailureHistoryMessage {MessageId = messageId});
			}

			var historyFailure = historyMessage.Failures[failureMethod];
			if (historyFailure != null)
			{
				return ++historyFailure.FailureCount;
			}

			historyMessage.Failures.Add(new FailureHistoryFailure(failureMethod, lastFailureDateTime) { FailureCount = 1 });
			return 1;
		}

		public bool Remove(string messageId)
		{
			return messages.TryRemove(messageId, out _);
		}

		public void Clear()
		{
			messages.Clear();
		}

		public int Count => messages.Count;

		public object SyncRoot => ((ICollection)messages).SyncRoot;

		public bool IsSynchronized => ((ICollection)messages).IsSynchronized;

		public void CopyTo(Array array, int index)
		{
			var temp = messages.Values.ToArray();
			temp.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return messages.Values.GetEnumerator();
		}
	}


	/// <summary>
	/// Identified by Name together with ServerName. Failures here are at mailbox level, separate
	/// from the per-message failures.
	/// </summary>
	public class FailureHistoryMailbox
	{
		[XmlArray("messages")]
		[XmlArrayItem("message")]
		public FailureHistoryMessageCollection Messages { get; } = new FailureHistoryMessageCollection();
		
		[XmlElement("failure")]
		public FailureHistoryFailureCollection Failures { get; } = new FailureHistoryFailureCollection();

		/// <summary>
		/// The parameterless constructor lets XmlSerializer create mailboxes while reading.
		/// </summary>
		public FailureHistoryMailbox() {}

		public FailureHistoryMailbox(string name, string serverName)
		{
			Name = name;
			ServerName = serverName;
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("serverName")]
		public string ServerName { get; set; }
	}


	public class FailureHistoryMailboxCollection : ICollection, IList<FailureHistoryMailbox>
	{
		/// <summary>
		/// Keyed by (Name, ServerName); Tuple compares both parts by value, so equal strings find
		/// the same mailbox.
		/// </summary>
		private readonly ConcurrentDictionary<Tuple<string, string>, FailureHistoryMailbox> mailboxes =
			new ConcurrentDictionary<Tuple<string, string>, FailureHistoryMailbox>();


		public FailureHistoryMailbox this[string mailboxName, string serverName]
		{
			get
			{
				// Reading a pair that is not stored adds an empty mailbox for it, which
				// RemoveEmptyMailboxes later drops before saving.
				var key = new Tuple<string, string>(mailboxName, serverName);
				if (!mailboxes.TryGetValue(key, out var mailbox))
				{
					mailbox = mailboxes.GetOrAdd(key, new FailureHistoryMailbox(mailboxName, serverName));
				}

				return mailbox;
			}
		}

		public FailureHistoryMailbox this[int index]
		{
			get
			{
				var mailboxAtIndex = mailboxes.Values.ElementAtOrDefault(index);
				return mailboxAtIndex;
			}
		}

		/// <summary>
		/// Mailboxes with neither messages nor mailbox-level failures are dropped.
		/// </summary>
		public void RemoveEmptyMailboxes()
		{
			var keys = mailboxes.Where(m => m.Value.Messages.Count == 0 && m.Value.Failures.Count == 0).Select(m => m.Key);
			foreach (var key in keys)
			{
				mailboxes.TryRemove(key, out _);
			}
		}

		FailureHistoryMailbox IList<FailureHistoryMailbox>.this[int index]
		{
			get => this[index];
			// Replacing by position is not supported; mailboxes can only be added by key.
			set => throw new NotSupportedException();
		}

		int IList<FailureHistoryMailbox>.IndexOf(FailureHistoryMailbox mailbox)
		{
			// Returns the position of the matching key in the current enumeration order, or -1 if
			// it is absent.
			var key = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
			int i = 0;
			foreach (var existingKey in mailboxes.Keys)
			{
				if (existingKey.Equals(key))
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		void IList<FailureHistoryMailbox>.Insert(int index, FailureHistoryMailbox mailbox)
		{
			// The index is ignored; the mailbox is added by key, and a duplicate key keeps the
			// existing entry.
			var key = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
			mailboxes.TryAdd(key, mailbox);
		}

		void IList<FailureHistoryMailbox>.RemoveAt(int index)
		{
			// Enumerable.ElementAt throws ArgumentOutOfRangeException for an index past the end.
			var key = mailboxes.Keys.ElementAt(index);
			mailboxes.TryRemove(key, out _);
		}

		public bool IsReadOnly => false;

		public void Add(FailureHistoryMailbox mailbox)
		{
			var key = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
			mailboxes.TryAdd(key, mailbox);
		}

		public void Clear()
		{
			mailboxes.Clear();
		}

		public void CopyTo(FailureHistoryMailbox[] array, int arrayIndex)
		{
			mailboxes.Values.CopyTo(array, arrayIndex);
		}

		public bool Remove(FailureHistoryMailbox mailbox)
		{
			var key = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
			return mailboxes.TryRemove(key, out _);
		}

		public int Count => mailboxes.Count;

		public object SyncRoot => ((ICollection)mailboxes).SyncRoot;

		public bool IsSynchronized => ((ICollection)mailboxes).IsSynchronized;

		public bool Contains(FailureHistoryMailbox mailbox)
		{
			var key = new Tuple<string, string>(mailbox.Name, mailbox.ServerName);
			return mailboxes.ContainsKey(key);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			// Only FailureHistoryMailbox[] arrays are accepted; any other array type fails the
			// cast.
			CopyTo((FailureHistoryMailbox[])array, index);
		}

		public IEnumerator<FailureHistoryMailbox> GetEnumerator()
		{
			return mailboxes.Values.GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}


	/// <summary>
	/// Count and time of the first recorded failure for one failure method.
	/// </summary>
	public class FailureHistoryFailure
	{
		public FailureHistoryFailure() {}

		public FailureHistoryFailure(FailureMethod failureMethod, DateTime lastFailureDateTime)
		{
			FailureMethod = failureMethod;
			LastFailureDateTime = lastFailureDateTime;
		}

		[XmlAttribute("method")]
		public FailureMethod FailureMethod { get; set; }

		[XmlAttribute("count")]
		public int FailureCount { get; set; }

		[XmlAttribute("lastFailureDateTime")]
		public DateTime LastFailureDateTime { get; set; }
	}


	public class FailureHistoryFailureCollection : ICollection
	{
		/// <summary>
		/// At most one entry per failure method; the entries are written as repeated failure
		/// elements.
		/// </summary>
		private readonly ConcurrentDictionary<FailureMethod, FailureHistoryFailure> failures =
			new ConcurrentDictionary<FailureMethod, FailureHistoryFailure>();


		public FailureHistoryFailure this[FailureMethod failureMethod]
		{
			get
			{
				if (failures.TryGetValue(failureMethod, out var failure)) return failure;
				return null;
			}
		}

		public FailureHistoryFailure this[int index]
		{
			get
			{
				var failureAtIndex = failures.Values.ElementAtOrDefault(index);
				return failureAtIndex;
			}
		}

		public void Add(FailureHistoryFailure failure)
		{
			failures.TryAdd(failure.FailureMethod, failure);
		}

		public int Add(FailureMethod failureMethod, DateTime lastFailureDateTime)
		{
			// An existing entry only has its count raised; otherwise a new entry starts at 1 with
			// the given time.
			if (failures.ContainsKey(failureMethod))
			{
				var failure = failures[failureMethod];
				return ++failure.FailureCount;
			}
			failures.TryAdd(failureMethod, new FailureHistoryFailure(failureMethod, lastFailureDateTime) { FailureCount = 1 });
			return 1;
		}

		public void Remove(FailureMethod failureMethod)
		{
			failures.TryRemove(failureMethod, out _);
		}

		internal bool ContainsKey(FailureMethod failureMethod)
		{
			return failures.ContainsKey(failureMethod);
		}

		public int Count => failures.Count;

		public object SyncRoot => ((ICollection)failures).SyncRoot;

		public bool IsSynchronized => ((ICollection)failures).IsSynchronized;

		public void CopyTo(Array array, int index)
		{
			var temp = failures.Values.ToArray();
			temp.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return failures.Values.GetEnumerator();
		}
	}
}
