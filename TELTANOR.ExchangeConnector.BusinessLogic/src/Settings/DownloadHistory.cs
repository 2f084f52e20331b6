using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using System.ComponentModel;

using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	/// <summary>
	/// Serialized as the downloadHistory root in the DownloadHistory namespace; a single
	/// process-wide instance is reached through Current and written back with SaveChanges.
	/// </summary>
	[XmlRoot("downloadHistory", Namespace = "DownloadHistory")]
	public class DownloadHistory
	{
		/// <summary>
		/// Name of a system-wide mutex, so every process using this name takes turns reading and
		/// writing the history file.
		/// </summary>
		private const string MutexGuid = "{3E745855-731C-422D-AD48-09A9EC6FE32B}";
		[NonSerialized]
		private static readonly object syncRoot = new Object();
		private static DownloadHistory current;

		private static string downloadHistoryFilePath;
		[XmlArray("mailboxes"), XmlArrayItem("mailbox")]
		public DownloadHistoryMailboxCollection Mailboxes { get; } = new DownloadHistoryMailboxCollection();

		private System.Version appVersion;

		private DownloadHistory()
		{
		}

		/// <summary>
		/// Loads the file once on first access; if the load fails, an empty history is used
		/// instead, so this never returns null.
		/// </summary>
		public static DownloadHistory Current
		{
			get
			{
				if (current == null)
				{
					lock (syncRoot)
					{
						if (current == null)
						{
							// The instance is fully built before it is published, so readers
							// outside the lock never see a half-loaded history.
							DownloadHistory downloadHistory = LoadDownloadHistory();
							Thread.MemoryBarrier();	// Ensures that all writes are committed before releasing this thread.
							current = downloadHistory;
						}
					}
				}
				return current;
			}
		}

		/// <summary>
		/// Evaluated once and cached, so a later change to the settings folder does not move the
		/// history file.
		/// </summary>
		private static string DownloadHistoryFilePath
		{
			get
			{
				if (downloadHistoryFilePath == null)
				{
					lock (syncRoot)
					{
						if (downloadHistoryFilePath == null)
						{
							string downloadHistoryFilePath = 
								Path.Combine(AppData.ApplicationSettingsFolder, "DownloadHistory.xml");
							Thread.MemoryBarrier();	// Ensures that all writes are committed before releasing this thread.
							DownloadHistory.downloadHistoryFilePath = downloadHistoryFilePath;
						}
					}
				}
				return downloadHistoryFilePath;
			}
		}

		private static string DownloadHistoryFileBackupPath
		{
			get
			{
				string backupPath = DownloadHistoryFilePath + ".bak";
				return backupPath;
			}
		}

		/// <summary>
		/// Carries the local time to the second, so each upgrade gets its own backup name; two
		/// upgrades in the same second would collide and File.Copy would throw.
		/// </summary>
		private static string UpgradeBackupFilePath
		{
			get
			{
				string backupFilePath =
					string.Format("DownloadHistory-v3-{0:yyyyMMddHHmmss}.xml", DateTime.Now);
				string backupPath = Path.Combine(AppData.ApplicationSettingsFolder, backupFilePath);
				return backupPath;
			}
		}

		/// <summary>
		/// Falls back to the running assembly version when the file carried none, so a saved file
		/// always has a version.
		/// </summary>
		[XmlIgnore]
		private System.Version AppVersion
		{
			get
			{
				if (this.appVersion == null)
				{
					lock (syncRoot)
					{
						if (this.appVersion == null)
						{
							var appVersion = AppSettings.AssemblyVersion;
							Thread.MemoryBarrier();	// Ensures that all writes are committed before releasing this thread.
							this.appVersion = appVersion;
						}
					}
				}
				return this.appVersion;
			}
			set { this.appVersion = value; }
		}

		/// <summary>
		/// String form of AppVersion for the version attribute; an empty or missing attribute
		/// leaves AppVersion unset, and an unparsable one makes System.Version throw.
		/// </summary>
		[XmlAttribute("version")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string AppVersionSerializable
		{
			get
			{
				if (this.AppVersion == null)
					return string.Empty;
				else
					return this.AppVersion.ToString();
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
					AppVersion = new System.Version(value);
			}
		}

		/// <summary>
		/// Returns the stored history, or a new empty one when the file is missing, corrupt or
		/// unreadable; a failure is logged and mailed to the administrator rather than thrown.
		/// </summary>
		private static DownloadHistory LoadDownloadHistory()
		{
			DownloadHistory downloadHistory = null;
			bool ownsMutex = false;
			try
			{
				// According to the docs, this handle may be closed with the Dispose, Close, or CloseHandle methods,
				// and The garbage collector calls the Close method of a Mutex object when the garbage collector determines
				// that the object is no longer in use. So, because I am finishing this use, the GC can do whatever it wants.
				var mutex = new Mutex(false, MutexGuid, out bool createdNew);
				try
				{
					// Wait for my turn with the file (must be called from inside the try block, because this call
					// may throw a AbandonedMutexException instead of returning true)
					mutex.WaitOne(Timeout.Infinite, false);
					ownsMutex = true;

					// Create the Settings folder if it doesn't exist
					AppData.EnsureFolderExists();

					// Upgrade runs before deserialization because the serializer only understands
					// the current layout and namespace.
					if (File.Exists(DownloadHistoryFilePath))
					{
						// Upgrade if necessary
						Upgrade();

						// Load the file contents
						using (var stream = new FileStream(DownloadHistoryFilePath, FileMode.Open, FileAccess.Read))
						using (var textReader = new XmlTextReader(stream))
						{
							var serializer = new XmlSerializer(typeof(DownloadHistory));
							downloadHistory = (DownloadHistory)serializer.Deserialize(textReader);
						}
					}

					// Release ownership of the mutex object (opposite of .WaitOne, above)
					mutex.ReleaseMutex();
					ownsMutex = false;
					mutex.Close();
				}
				finally
				{
					if (ownsMutex)
						mutex.ReleaseMutex();
					mutex?.Dispose();
				}
			}
			catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
			{
				string msg = Resources.CorruptFileErrorMessageFormat("download history", DownloadHistoryFilePath);
				Logger.LogException(msg, ex);
				EmailNotification.Send(Resources.CriticalErrorEmailSubject, msg, ex, isHighPriority: true);
			}
			catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
			{
				string msg = Resources.IOFileReadErrorMessageFormat("download history", DownloadHistoryFilePath);
				Logger.LogException(msg, ex);
				EmailNotification.Send(Resources.CriticalErrorEmailSubject, msg, ex, isHighPriority: true);
			}
			if (downloadHistory == null)
				downloadHistory = new DownloadHistory();
			return downloadHistory;
		}

		/// <summary>
		/// Builds an XPath string literal for any value. XPath has no escape character, so a value
		/// holding both quote kinds is joined with concat; for example a'b"c becomes
		/// concat('a',"'",'b"c').
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Rewrites the file in place when its version is older than the assembly. A missing or
		/// empty version counts as 0.0, so the v3 to v4 move also runs. The caller must already
		/// hold the mutex.
		/// </summary>
		private static void Upgrade()
		{
			// This only gets called by DownloadHistory.cs's LoadDownloadHistory(), which already has the mutex

			XmlDocument doc = new XmlDocument();
			doc.Load(DownloadHistoryFilePath);
			XmlElement rootElement = doc.DocumentElement;
			if (rootElement != null)
			{
				// Perform upgrades
				XmlAttribute attrVersion = rootElement.Attributes["version"];
				// A malformed version string throws here; it is not caught by the XmlException
				// handler in the caller.
				System.Version docVersion = string.IsNullOrEmpty(attrVersion?.Value) ? new System.Version(0, 0) : new System.Version(attrVersion.Value);
				if (attrVersion == null || attrVersion.Value == null || docVersion < AppSettings.AssemblyVersion)
				{
					// Upgrade from v3 format to v4 format: Create blank mailboxes element, move message elements in
					if (docVersion.Major < 4)
					{
						// Save a backup first, just in case
						File.Copy(DownloadHistoryFilePath, UpgradeBackupFilePath);
						
						// Set version number and namespace
						rootElement.SetAttribute("version", AppSettings.AssemblyVersion.ToString());
						// Needed so the serializer's DownloadHistory namespace matches the root
						// when the file is reloaded.
						rootElement.SetAttribute("xmlns", "DownloadHistory");

						// Get list of messages
						XmlNodeList messageNodeList = rootElement.SelectNodes("message");
						// SelectNodes returns a snapshot, so the message elements can be removed
						// from the root while the loop goes over them.
						if (messageNodeList != null)
						{
							XmlElement mailboxesElement = doc.CreateElement("mailboxes");
							rootElement.AppendChild(mailboxesElement);

							// Process each message node
							foreach (XmlNode messageNode in messageNodeList)
							{
								if (messageNode is XmlElement mailboxMessageElement)
								{
									// The element is detached first and only re-added under a
									// mailbox, so a malformed id quietly drops that message.
									rootElement.RemoveChild(mailboxMessageElement);

									// Strip all invalid characters
									string oneToken = mailboxMessageElement.Attributes["id"].Value;
									mailboxMessageElement.Attributes["id"].Value = new string(oneToken.Where(XmlConvert.IsXmlChar).ToArray());

									// Split the token
									int firstSpaceIndex = oneToken.IndexOf(' ');
									int lastSpaceIndex = oneToken.LastIndexOf(' ');
									if (firstSpaceIndex >= 0 && lastSpaceIndex >= 0 && lastSpaceIndex > firstSpaceIndex)
									{
										string subjectAndDate = oneToken.Substring(0, firstSpaceIndex);
										string mailbox = oneToken.Substring(firstSpaceIndex + 1, lastSpaceIndex - firstSpaceIndex - 1);
										string serverName = oneToken.Substring(lastSpaceIndex + 1, oneToken.Length - lastSpaceIndex - 1);
										if (!string.IsNullOrEmpty(subjectAndDate) && !string.IsNullOrEmpty(mailbox) && !string.IsNullOrEmpty(serverName))
										{
											// Ensure that the changed structure is in place (create mailbox* element if it doesn't exist)
											XmlElement mailboxElement = (XmlElement)mailboxesElement.SelectSingleNode("mailbox[@name=" + XPathLiteral(mailbox) + " and @serverName=" + XPathLiteral(serverName) + "]");
											if (mailboxElement == null)
											{
												mailboxElement = doc.CreateElement("mailbox");
												mailboxElement.SetAttribute("name", mailbox);
												mailboxElement.SetAttribute("serverName", serverName);
												mailboxesElement.AppendChild(mailboxElement);
											}
											// ReSharper disable once PossibleNullReferenceException
											XmlElement messagesElement = (XmlElement)mailboxElement.SelectSingleNode("messages");
											if (messagesElement == null)
											{
												messagesElement = doc.CreateElement("messages");
												mailboxElement.AppendChild(messagesElement);
											}

											// Parse download date (if invalid, default to Now)
											DateTime downloadDate;
											try
											{
												downloadDate = XmlConvert.ToDateTime(mailboxMessageElement.Attributes["date"].Value, XmlDateTimeSerializationMode.Local);
											}
											catch (FormatException)
											{
												downloadDate = DateTime.UtcNow;
											}

											// Upgrade lastMessageKey* to combined key
											mailboxMessageElement.SetAttribute("id", subjectAndDate);
											mailboxMessageElement.SetAttribute("downloadDate", XmlConvert.ToString(downloadDate,
												XmlDateTimeSerializationMode.Utc));
											mailboxMessageElement.RemoveAttribute("date");

											// Add the element as an appendant of the proper mailboxes element
											XmlNode currentMailboxElement =
												// ReSharper disable once PossibleNullReferenceException
												messagesElement.SelectSingleNode("message[@id=" + XPathLiteral(subjectAndDate) + "]");
											// Duplicate keys within one mailbox keep only the
											// first occurrence.
											if (currentMailboxElement == null)
											{
												messagesElement.AppendChild(mailboxMessageElement);
											}
										}
									}
								}
							}
						}
					}
					// Also reached when the version is older but the major version is already 4 or
					// more; in that case the file is saved back unchanged.
					doc.Save(DownloadHistoryFilePath);
				}
			}
		}

		/// <summary>
		/// Holds both the in-process lock and the cross-process mutex. The old file is copied to
		/// .bak first and copied back if writing fails, so a broken write does not leave the file
		/// truncated.
		/// </summary>
		public void SaveChanges()
		{
			Logger.LogVerbose("Saving download history...");
			bool ownsMutex = false;

			// Save changes
			lock (syncRoot)
			{
				try
				{
					// According to the docs, this handle may be closed with the Dispose, Close, or CloseHandle methods,
					// and The garbage collector calls the Close method of a Mutex object when the garbage collector determines
					// that the object is no longer in use. So, because I am finishing this use, the GC can do whatever it wants.
					var mutex = new Mutex(false, MutexGuid, out bool createdNew);
					try
					{
						// Wait for my turn with the file (must be called from inside the try block, because this call
						// may throw a AbandonedMutexException instead of returning true)
						mutex.WaitOne(Timeout.Infinite, false);
						ownsMutex = true;
						// Create a new static instance if one does not exist
						if (current == null)
						{
							DownloadHistory downloadHistory = this;
							Thread.MemoryBarrier();	// Ensures that all writes are committed before releasing this thread.
							current = downloadHistory;
						}
						// Cleanup
						Mailboxes.RemoveEmptyMailboxes();
						// Cleared so the next save stamps the version of the assembly that is
						// running then.
						appVersion = null;
						// Save the file contents
						try
						{
							if (File.Exists(DownloadHistoryFilePath))
								File.Copy(DownloadHistoryFilePath, DownloadHistoryFileBackupPath, true);

							// FileMode.Create truncates the existing file; WriteThrough sends the
							// write straight to disk instead of leaving it only in cache.
							using (var stream = new FileStream(DownloadHistoryFilePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough))
							using (var textWriter = new XmlTextWriter(stream, Encoding.Unicode))
							{
								// Format file contents
								textWriter.IndentChar = '\t';
								textWriter.Indentation = 1;
								textWriter.Formatting = Formatting.Indented;

								// Set namespaces (none)
								var ns = new XmlSerializerNamespaces();
								// Maps the DownloadHistory namespace as the default one, so
								// elements carry no prefix.
								ns.Add(string.Empty, "DownloadHistory");

								// Write contents to the file
								var serializer = new XmlSerializer(typeof(DownloadHistory));
								serializer.Serialize(textWriter, this, ns);
								textWriter.Flush();
								textWriter.Close();
							}

							try
							{
								if (File.Exists(DownloadHistoryFileBackupPath))
									File.Delete(DownloadHistoryFileBackupPath);
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
								// Ignore this exception, because it just means that we can't delete the backup file, but the update is still good
							}
						}
						catch
						{
							try
							{
								File.Copy(DownloadHistoryFileBackupPath, DownloadHistoryFilePath, true);
								File.Delete(DownloadHistoryFileBackupPath);
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
								// Ignore this exception, because it just means that we can't delete the backup file, but the restore still worked
							}
							// Rethrown after the restore so the outer handlers log the failure;
							// the backup is then left in place if the restore fails.
							throw;
						}
						// Release ownership of the mutex object (opposite of .WaitOne, above)
						mutex.ReleaseMutex();
						ownsMutex = false;
						mutex.Close();
					}
					finally
					{
						if (ownsMutex)
							mutex.ReleaseMutex();
						mutex?.Dispose();
					}
				}
				catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
				{
					string msg = Resources.CorruptFileSavingErrorMessageFormat("download history", DownloadHistoryFilePath);
					Logger.LogException(msg, ex);
					EmailNotification.Send(Resources.CriticalErrorEmailSubject, msg, ex, isHighPriority: true);
				}
				catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is WaitHandleCannotBeOpenedException)
				{
					string msg = Resources.IOFileWriteErrorMessageFormat("download history", DownloadHistoryFilePath);
					Logger.LogException(msg, ex);
					EmailNotification.Send(Resources.CriticalErrorEmailSubject, msg, ex, isHighPriority: true);
				}
			}

			// Also logged when a save error was caught and reported above.
			Logger.LogInfo("Download history saved successfully.");
		}
	}
}
