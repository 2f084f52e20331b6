/*
 * Keeps an in-memory map of downloaded message IDs to their download times and persists it as an
 * XML file in the application settings folder. DownloadHour separately records whether a given
 * weekday and hour is a download hour. LoadXml must run before WriteXml, because LoadXml creates
 * the XmlDocument that WriteXml rewrites. On the first run, LoadXml also seeds the file from an
 * embedded resource. Add, Remove, ClearMailbox and the other members only touch the dictionary, so
 * their changes reach disk only when WriteXml runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// Plain value holder; the constructor stores the hour as given, with no range check.
	/// </summary>
	public class DownloadHour
	{
		private DayOfWeek dayOfWeek;

		public System.DayOfWeek DayOfWeek
		{
			get { return dayOfWeek; }
			set { dayOfWeek = value; }
		}

		private int hourOfDay;

		public int HourOfDay
		{
			get { return hourOfDay; }
			set { hourOfDay = value; }
		}

		private bool isDownloadHour;

		public bool IsDownloadHour
		{
			get { return isDownloadHour; }
			set { isDownloadHour = value; }
		}

		public DownloadHour(DayOfWeek dayOfWeek, int hourOfDay, bool isDownloadHour)
		{
			this.dayOfWeek = dayOfWeek;
			this.hourOfDay = hourOfDay;
			this.isDownloadHour = isDownloadHour;
		}
	}

	public static class DownloadHistory
	{
		/// <summary>
		/// Uses the default string comparer, so ID lookups are ordinal and case-sensitive.
		/// </summary>
		private static readonly Dictionary<string, DateTime> messageIDs = new Dictionary<string, DateTime>();

		// synchronization object used by threads
		[NonSerialized]
		private static readonly object syncRoot = new object();
		/// <summary>
		/// Lock object exposed to callers; none of the dictionary operations below acquire it
		/// themselves, so cross-thread locking happens outside these methods.
		/// </summary>
		public static object SyncRoot
		{
			get { return syncRoot; }
		}

		private static XmlDocument xmlDoc;
		private static bool hasLoaded;

		public static bool HasLoaded
		{
			get { return hasLoaded; }
		}

		private static string downloadHistoryFilePath;

		/// <summary>
		/// Built once on first access and cached. LoadXml reads the field directly, which works
		/// because its File.Exists check has already gone through this getter.
		/// </summary>
		private static string DownloadHistoryFilePath
		{
			get
			{
				if (downloadHistoryFilePath == null)
				{
					downloadHistoryFilePath = Path.Combine(Configuration.ApplicationSettingsFolder, "DownloadHistory.xml");
				}
				return downloadHistoryFilePath;
			}
		}

		public static void Add(string messageID, DateTime date)
		{
			// A repeated ID is ignored, so the first recorded date is kept rather than
			// overwritten.
			if (!messageIDs.ContainsKey(messageID))
			{
				messageIDs.Add(messageID, date);
			}
		}

		public static bool Contains(string messageID)
		{
			return messageIDs.ContainsKey(messageID);
		}

		public static DateTime GetDownloadDate(string messageID)
		{
			// Throws KeyNotFoundException for an unknown ID, so check Contains first.
			return messageIDs[messageID];
		}

		public static void Remove(string messageID)
		{
			messageIDs.Remove(messageID);
		}

		public static void Clear()
		{
			messageIDs.Clear();
		}

		public static void ClearMailbox(Pop3Mailbox mailbox)
		{
			// find messages ids that correspond only to this mailbox
			// message id will look like :                 {GUID} <mailbox name> <server name>
			// mailbox name/server will match something like              "<mailbox name> <server name>"
			// match on end of string to get correct results
			string endOfMessageID = string.Format("{0} {1}", mailbox.Name, mailbox.ServerName);
			// Matching IDs are gathered first and removed afterwards, because removing from the
			// dictionary while enumerating its Keys throws InvalidOperationException.
			System.Collections.ArrayList listItems = new System.Collections.ArrayList();

			foreach (string messageID in messageIDs.Keys)
			{
				// For Name "inbox" and ServerName "mail1" the suffix is "inbox mail1", so "{id}
				// inbox mail1" matches; any ID that merely ends with that text also matches.
				if (messageID.EndsWith(endOfMessageID))
				{
					listItems.Add(messageID);
				}
			}
			foreach (string listItem in listItems)
			{
				messageIDs.Remove(listItem);
			}
		}

		public static void LoadXml()
		{
			// On the first run, the embedded template is copied to disk, and the settings folder
			// is created if it is missing.
			if (!File.Exists(DownloadHistoryFilePath))
			{
				if (!Directory.Exists(Configuration.ApplicationSettingsFolder))
				{
					Directory.CreateDirectory(Configuration.ApplicationSettingsFolder);
				}

				Assembly assembly = Assembly.GetExecutingAssembly();
				// GetManifestResourceStream returns null when no resource has this name, and the
				// StreamReader constructor then throws.
				System.IO.Stream stream = assembly.GetManifestResourceStream("TELTANOR.ExchangeConnector.BusinessLogic.DownloadHistory.xml");
				StreamReader reader = new StreamReader(stream);
				string contents = reader.ReadToEnd();
				reader.Close();

				StreamWriter writer = new StreamWriter(DownloadHistoryFilePath);
				writer.Write(contents);
				writer.Close();
			}

			xmlDoc = new XmlDocument();
			// A null resolver keeps the load from fetching external DTDs or entities.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(downloadHistoryFilePath);
			XmlNode downloadHistory = xmlDoc.SelectSingleNode("downloadHistory");
			// Each child of the root is read as a message with id and date attributes. The
			// dictionary is not cleared first, so Add throws ArgumentException if an ID is already
			// present, whether from a repeated element or from earlier Add calls.
			foreach (XmlNode messageNode in downloadHistory.ChildNodes)
			{
				string messageID = messageNode.Attributes["id"].Value;
				DateTime date;
				try
				{
					// A date that is not valid XML date-time text falls back to the current time
					// instead of failing the whole load.
					date = XmlConvert.ToDateTime(messageNode.Attributes["date"].Value, XmlDateTimeSerializationMode.Local);
				}
				catch (FormatException)
				{
					// ignore and just use now
					date = DateTime.Now;
				}
				messageIDs.Add(messageID, date);
			}

			hasLoaded = true;
		}

		public static void WriteXml()
		{
			XmlNode downloadHistory = xmlDoc.SelectSingleNode("downloadHistory");
			// RemoveAll clears the root's attributes as well as its children; the root is then
			// rebuilt from the dictionary in enumeration order.
			downloadHistory.RemoveAll();
			foreach (string messageID in messageIDs.Keys)
			{
				XmlElement message = xmlDoc.CreateElement("message");
				XmlAttribute idAttribute = xmlDoc.CreateAttribute("id");
				idAttribute.Value = messageID;
				message.Attributes.Append(idAttribute);
				XmlAttribute dateAttribute = xmlDoc.CreateAttribute("date");
				DateTime date = messageIDs[messageID];
				// Local mode writes local time with its UTC offset, and LoadXml reads it back in
				// the same mode.
				dateAttribute.Value = XmlConvert.ToString(date, XmlDateTimeSerializationMode.Local);
				message.Attributes.Append(dateAttribute);
				downloadHistory.AppendChild(message);
			}

			// Assumes the first node is the template's XML declaration, otherwise the cast throws.
			// Its encoding is set to "unicode" so the declaration matches the UTF-16 writer below.
			XmlDeclaration declaration = (XmlDeclaration)xmlDoc.ChildNodes[0];
			declaration.Encoding = "unicode";

			// Overwrites the existing file with the indented document.
			using (XmlTextWriter writer = new XmlTextWriter(DownloadHistoryFilePath, Encoding.Unicode))
			{
				writer.Formatting = Formatting.Indented;
				xmlDoc.WriteTo(writer);
				writer.Flush();
				writer.Close();
			}
		}
	}
}
