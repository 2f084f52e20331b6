/*
 * Process-wide memory of which messages already had an SMTP or folder delivery failure reported,
 * and which mailbox logins failed, so DeliveryService reports each failure once. The SMTP and
 * folder sets are saved to an XML file in the application settings folder. Failed logins are kept
 * only in memory. LoadXml must run before WriteXml, because WriteXml rewrites the document LoadXml
 * created. None of these methods lock; callers hold SyncRoot around them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Text;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class FailureHistory
    {
        [field: NonSerialized()]
        private static readonly object syncRoot = new object();
        private static readonly Dictionary<string, DateTime> smtpFailureIDs =
            new Dictionary<string, DateTime>();

        private static readonly Dictionary<string, DateTime> folderFailureIDs =
            new Dictionary<string, DateTime>();

        /// <summary>
        /// Keyed by mailbox name and server name joined with an underscore.
        /// </summary>
        private static readonly Dictionary<string, DateTime> failedLogins = new Dictionary<string, DateTime>();

        private static string failureHistoryFilePath;
        /// <summary>
        /// Volatile because DeliveryService reads and writes it without taking SyncRoot.
        /// </summary>
        private static volatile bool hasReportedInternetNotAvailable;
        private static bool hasLoaded;
        private static XmlDocument xmlDoc;

        public static object SyncRoot
        {
            get { return syncRoot; }
        }


        private static string FailureHistoryFilePath
        {
            get
            {
                if (failureHistoryFilePath == null)
                {
                    failureHistoryFilePath = Path.Combine(Configuration.ApplicationSettingsFolder, "FailureHistory.xml");
                }
                return failureHistoryFilePath;
            }
        }

        public static bool HasReportedInternetNotAvailable
        {
            get { return hasReportedInternetNotAvailable; }
            set { hasReportedInternetNotAvailable = value; }
        }

        public static bool HasLoaded
        {
            get { return hasLoaded; }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate ID, so callers check ContainsSmtp
        /// first under the lock. The same holds for AddFolder and AddLogin.
        /// </summary>
        public static void AddSmtp(string messageID)
        {
            smtpFailureIDs.Add(messageID, DateTime.Now);
        }

        public static void AddFolder(string messageID)
        {
            folderFailureIDs.Add(messageID, DateTime.Now);
        }

        public static void AddLogin(string mailboxName, string serverName)
        {
            failedLogins.Add(mailboxName + "_" + serverName, DateTime.Now);
        }

        public static bool ContainsSmtp(string messageID)
        {
            return smtpFailureIDs.ContainsKey(messageID);
        }

        public static void RemoveSmtp(string messageID)
        {
            smtpFailureIDs.Remove(messageID);
        }

        public static bool ContainsFolder(string messageID)
        {
            return folderFailureIDs.ContainsKey(messageID);
        }

        public static void RemoveFolder(string messageID)
        {
            folderFailureIDs.Remove(messageID);
        }

        public static bool ContainsLogin(string mailboxName, string serverName)
        {
            return failedLogins.ContainsKey(mailboxName + "_" + serverName);
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException when the key is missing, so callers check
        /// ContainsLogin first. The entry is dropped only once it is at least 30 minutes old.
        /// Example: recorded at 10:00, it is kept by a login at 10:20 and removed by one at 10:30.
        /// </summary>
        public static void RemoveLogin(string mailboxName, string serverName)
        {
            string mailboxKey = mailboxName + "_" + serverName;
            if (((TimeSpan)(DateTime.Now - failedLogins[mailboxKey])).TotalMinutes >= 30)
            {
                failedLogins.Remove(mailboxKey);
            }
        }

        /// <summary>
        /// Replaces the in-memory SMTP and folder sets with the file's contents and leaves failed
        /// logins untouched. If the file is missing, the template embedded in the assembly is
        /// copied out first, creating the settings folder when needed.
        /// </summary>
        public static void LoadXml()
        {
            smtpFailureIDs.Clear();
            folderFailureIDs.Clear();

            if (!File.Exists(FailureHistoryFilePath))
            {
                if (!Directory.Exists(Configuration.ApplicationSettingsFolder))
                {
                    Directory.CreateDirectory(Configuration.ApplicationSettingsFolder);

                }

                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream("TELTANOR.ExchangeConnector.BusinessLogic.FailureHistory.xml");
                using (StreamReader sr = new StreamReader(stream))
                {
                    string xmlText = sr.ReadToEnd();

                    using (StreamWriter sw = new StreamWriter(FailureHistoryFilePath))
                    {
                        sw.Write(xmlText);
                    }
                }
            }

            using (StreamReader reader = new StreamReader(FailureHistoryFilePath))
            {
                xmlDoc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(reader);
                // The root element must contain smtp and folder elements, each holding message
                // elements with id and date attributes. A duplicate id in the file makes Add
                // throw.
                XmlNode smtpNode = xmlDoc.DocumentElement.SelectSingleNode("smtp");

                foreach (XmlNode messageNode in smtpNode.ChildNodes)
                {
                    string id = messageNode.Attributes["id"].Value;
                    DateTime failureDate = Convert.ToDateTime(messageNode.Attributes["date"].Value);
                    smtpFailureIDs.Add(id, failureDate);
                }

                XmlNode folderNode = xmlDoc.DocumentElement.SelectSingleNode("folder");

                foreach (XmlNode messageNode in folderNode.ChildNodes)
                {
                    string id = messageNode.Attributes["id"].Value;
                    DateTime failureDate = Convert.ToDateTime(messageNode.Attributes["date"].Value);

                    folderFailureIDs.Add(id, failureDate);
                }
            }

            hasLoaded = true;
        }

        /// <summary>
        /// Rebuilds the smtp and folder children from the dictionaries and overwrites the file as
        /// indented UTF-16. xmlDoc is created only in LoadXml.
        /// </summary>
        public static void WriteXml()
        {
            XmlNode smtpNode = xmlDoc.DocumentElement.SelectSingleNode("smtp");
            smtpNode.RemoveAll();

            foreach (string id in smtpFailureIDs.Keys)
            {
                XmlElement messageNode = xmlDoc.CreateElement("message");

                XmlAttribute idAttribute = xmlDoc.CreateAttribute("id");
                idAttribute.Value = id;
                messageNode.Attributes.Append(idAttribute);

                XmlAttribute dateAttribute = xmlDoc.CreateAttribute("date");
                DateTime date = smtpFailureIDs[id];
                // Dates are written as local-time XML strings, which Convert.ToDateTime reads back
                // in LoadXml.
                dateAttribute.Value = XmlConvert.ToString(date, XmlDateTimeSerializationMode.Local);
                messageNode.Attributes.Append(dateAttribute);

                smtpNode.AppendChild(messageNode);
            }

            XmlNode folderNode = xmlDoc.DocumentElement.SelectSingleNode("folder");
            folderNode.RemoveAll();

            foreach (string id in folderFailureIDs.Keys)
            {
                XmlElement messageNode = xmlDoc.CreateElement("message");

                XmlAttribute idAttribute = xmlDoc.CreateAttribute("id");
                idAttribute.Value = id;
                messageNode.Attributes.Append(idAttribute);

                XmlAttribute dateAttribute = xmlDoc.CreateAttribute("date");
                DateTime date = folderFailureIDs[id];
                dateAttribute.Value = XmlConvert.ToString(date, XmlDateTimeSerializationMode.Local);
                messageNode.Attributes.Append(dateAttribute);

                folderNode.AppendChild(messageNode);
            }

            // Set the encoding in the xml declaration.
            XmlDeclaration xmldecl = ((XmlDeclaration)(xmlDoc.ChildNodes[0]));
            xmldecl.Encoding = "unicode";

            using (XmlTextWriter xmlWriter = new XmlTextWriter(FailureHistoryFilePath, Encoding.Unicode))
            {
                // Write the document to file
                xmlWriter.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
                xmlWriter.Close();
            }
        }
    }
}
