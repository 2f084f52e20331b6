/*
 * Keeps the service's settings in one XML document, loaded from a file under the common
 * application data folder, and exposes each setting as a static property that reads or writes one
 * attribute of that document under a single lock. The static constructor creates the in-memory
 * collections and calls LoadXml. LoadXml creates the file from an embedded resource when it is
 * absent, parses it, and fills the download-hour, mailbox and recipient-header collections.
 * Property setters and SetPop3DownloadHour change only the in-memory document, and nothing reaches
 * disk until WriteXml rebuilds the collection nodes and rewrites the file. Many getters also add a
 * missing attribute with its default, so a later WriteXml saves defaults that were only read.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// Singleton class to encapsulate configuration details.
	/// </summary>
	public static class Configuration
	{
		/// <summary>
		/// Lock object to control concurrent access.
		/// </summary>
		[NonSerialized] 
		private static readonly object syncRoot;
        
		/// <summary>
		/// Xml Document that stores service configuration.
		/// </summary>
		private static XmlDocument xmlDoc;
        /// <summary>
		/// String that stores the DNS domain name portion of the service's hostname.
		/// </summary>
		private static string dnsDomainName;
		/// <summary>
		/// Collection of Pop3Mailbox objects.
		/// </summary>
		private static readonly Pop3MailboxCollection mailboxes;
		/// <summary>
		/// Collection of Download hours.
		/// </summary>
		private static readonly DownloadHourCollection downloadHours;
		/// <summary>
		/// Trace switch.
		/// </summary>
		private static TraceSwitch traceSwitch;
		/// <summary>
		/// Application settings folder.
		/// </summary>
		private static string applicationSettingsFolder;
        /// <summary>
        /// Holds the list of configured custom recipient headers. Values in this
        /// collection are not used, so to conserve memory the .NET Dictionary class was deemed
        /// a better choice over a string collection class.
        /// </summary>
        private static readonly Dictionary<string, string> customRecipientHeaders;
				
		/// <summary>
		/// Static constructor for the Configuration class.
		/// </summary>
		static Configuration()
		{
			// The three collections are created before LoadXml runs because LoadXml clears and
			// refills them. An exception thrown while loading surfaces as a
			// TypeInitializationException on first use of the class, and the class then stays
			// unusable for the life of the process.
			syncRoot = new Object();
			mailboxes = new Pop3MailboxCollection();
			downloadHours = new DownloadHourCollection();
            customRecipientHeaders = new Dictionary<string, string>();

			//Read the configuration file.
			LoadXml();
		}

		/// <summary>
		/// Trace switch.
		/// </summary>
		public static TraceSwitch TraceSwitch
		{
			get { 
				// Created lazily on first read. A switch named TraceLevelSwitch takes its level
				// from the switches section of the application configuration file, which is
				// separate from the XML document used by the rest of this class.
				if(traceSwitch == null) {
					traceSwitch = new TraceSwitch("TraceLevelSwitch", "Service-level trace switch"); 
				}
				return traceSwitch; 
			}
		}

		/// <summary>
		/// Gets the common application settings folder.
		/// </summary>
		public static string ApplicationSettingsFolder
		{
			get
			{
                // Computed once and cached: the common application data folder with two fixed
                // subfolders appended. LoadXml and WriteXml build the same folder by string
                // concatenation and add the Configuration.xml file name, so all three paths must
                // change together.
                if (applicationSettingsFolder == null)
                {
                    String base1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    String base2 = Path.Combine(base1, "FenriZa");
                    String base3 = Path.Combine(base2, "Exchange Connector");
                    applicationSettingsFolder = base3;
                }
				return applicationSettingsFolder;
			}
		}

		/// <summary>
		/// Sets/gets the delivery method the service will use for new mail. True will copy incoming mail to 
		/// a local folder.
		/// </summary>
		public static bool DeliverToFolder
		{
			get { 
				bool retVal;
				// XmlConvert.ToBoolean accepts only lowercase true or false, or 1 or 0, so a
				// hand-edited value such as True makes this getter throw. No default is created
				// here, so a missing delivery element or deliverToFolder attribute throws a
				// NullReferenceException.
				lock (syncRoot) 
				{
					retVal = System.Xml.XmlConvert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deliverToFolder"].Value);
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					// XmlConvert.ToString writes lowercase true or false, the only spelling the
					// strict getter reads back.
					xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deliverToFolder"].Value = 
						XmlConvert.ToString(value);
				}
			}
		}

        /// <summary>
        /// Sets/gets whether to add a X-Delivery-Failure to the message header when 
        /// an error delivering a message occurs.
        /// </summary>
        public static bool AppendDeliveryFailureHeader
        {
            get
            {
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    // When the attribute is absent it is added with a default before it is read.
                    // The getter then returns true and leaves the attribute in the document for
                    // the next WriteXml. The errors element itself must already exist.
                    if (xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureHeader"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("appendDeliveryFailureHeader");
                        // bool.ToString yields True with a capital T, unlike the lowercase text
                        // the setter writes through XmlConvert. Convert.ToBoolean below ignores
                        // case, so both spellings read correctly.
                        addAttribute.Value = true.ToString();
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes.Append(addAttribute);
                    }
                    retVal = System.Convert.ToBoolean(
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureHeader"].Value);
                }
                return retVal;
            }
            set
            {
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    // Create-or-update setter: it appends the attribute if absent and otherwise
                    // overwrites it. A missing attribute is not an error here, but the errors
                    // element must exist.
                    if (xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureHeader"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("appendDeliveryFailureHeader");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureHeader"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets/gets whether to append a X-Delivery-Failure to the subject line when an
        /// error delivering a message occurs. This would be used only in rare circumstances when
        /// the user's email client wasn't capable of rendering email header values.
        /// </summary>
        public static bool AppendDeliveryFailureSubject
        {
            get
            {
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureSubject"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("appendDeliveryFailureSubject");
                        // The same create-on-read pattern as AppendDeliveryFailureHeader, except
                        // that a missing attribute defaults to False.
                        addAttribute.Value = false.ToString();
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes.Append(addAttribute);
                    }
                    retVal = System.Convert.ToBoolean(
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureSubject"].Value);
                }
                return retVal;
            }
            set
            {
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureSubject"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("appendDeliveryFailureSubject");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["appendDeliveryFailureSubject"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

		/// <summary>
		/// Sets/gets the folder to deliver messages to (when Deliver To Folder option is set).
		/// </summary>
		public static string Folder
		{
			get {
				string retVal;
				lock (syncRoot) 
				{
					// The trailing backslash is added only to the returned copy, never to the
					// stored value. Example: a stored C:\Mail is returned as C:\Mail\, a stored
					// C:\Mail\ comes back unchanged, and an empty value stays empty instead of
					// becoming a lone backslash.
					retVal = xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["folder"].Value;
					//Add a backslash to the folder if one is not already present
                    if (retVal.Length > 0 && !retVal.EndsWith(@"\"))
					{
                        retVal += @"\";
					}
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					// Stored exactly as given, without a trailing backslash, because the getter
					// normalises on read. The folder attribute must already exist.
					xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["folder"].Value = 
						value;
				}
			}
		}

		/// <summary>
		/// Sets/gets the exchange server name to deliver messages to (when deliver to exchange option is set).
		/// </summary>
		public static string ExchangeServer
		{
			get { 
				string retVal;
				lock (syncRoot) 
				{
					// Returned exactly as stored. No default is supplied, so a missing attribute
					// throws.
					retVal = 
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["exchangeServer"].Value;
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["exchangeServer"].Value = value;
				}
			}
		}
        
        /// <summary>
        /// Sets/gets the TCP port of the Exchange SMTP service.
        /// </summary>
        public static int ExchangeSmtpPort
        {
            get
            {
                XmlAttribute addAttribute;
                int retVal;
                lock (syncRoot)
                {
                    // When the attribute is absent it is written as 25 and 25 is returned at once;
                    // returning from inside the lock block still releases the lock. Otherwise
                    // Convert.ToInt32 parses the text and throws FormatException for non-numeric
                    // or empty values.
                    if (xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpPort"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("smtpPort");
                        addAttribute.Value = "25";
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
                        return 25;
                    }
                    retVal = System.Convert.ToInt32(
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpPort"].Value);
                }
                return retVal;
            }
            set
            {
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpPort"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("smtpPort");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpPort"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets/gets whether to use SSL (TLS) when connecting to the SMTP server.
        /// </summary>
        public static bool ExchangeSmtpUseSsl
        {
            get
            {
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    // Absent means false: the attribute is added with that value and false is
                    // returned without parsing.
                    if (xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpSsl"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("smtpSsl");
                        addAttribute.Value = "false";
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
                        return false;
                    }
                    retVal = System.Convert.ToBoolean(
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpSsl"].Value);
                }
                return retVal;
            }
            set
            {
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpSsl"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("smtpSsl");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["smtpSsl"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

		/// <summary>
		/// Sets/gets whether to delete rejected POP mail messages.
		/// </summary>
		public static bool DeleteRejectedMessages
		{
			get { 
				XmlAttribute addAttribute;
				bool retVal;
				lock (syncRoot) 
				{
					// The same create-on-read pattern, with a default of false kept on the
					// delivery element.
					if(xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deleteRejectedMessages"] == null) 
					{
						addAttribute = xmlDoc.CreateAttribute("deleteRejectedMessages");
						addAttribute.Value = "false";
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
						return false;
					}
					retVal = System.Convert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deleteRejectedMessages"].Value);
				}
				return retVal;
			}
			set 
			{ 
				XmlAttribute addAttribute;
				lock (syncRoot) 
				{
					if(xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deleteRejectedMessages"] == null) 
					{
						addAttribute = xmlDoc.CreateAttribute("deleteRejectedMessages");
						addAttribute.Value = XmlConvert.ToString(value);
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes.Append(addAttribute);
					}
					else
					{
						xmlDoc.DocumentElement.SelectSingleNode("delivery").Attributes["deleteRejectedMessages"].Value = 
							XmlConvert.ToString(value);
					}
				}
			}
		}

		/// <summary>
		/// Sets/gets the time interval (in minutes) between POP downloads.
		/// </summary>
		public static int DownloadInterval
		{
			get { 
				int retVal;
				lock (syncRoot) 
				{
					// There is no default here. XmlConvert.ToInt32 throws for an empty or
					// non-numeric value, so download/interval must exist in the file with a
					// number.
					retVal = XmlConvert.ToInt32(
						xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["interval"].Value);
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["interval"].Value = 
						XmlConvert.ToString(value);
				}
			}
		}
		
		/// <summary>
		/// Sets/gets whether to send a service failure notification email to the administrator.
		/// </summary>
		public static bool SendFatalErrorReports
		{
			get { 
				bool retVal;
				lock (syncRoot) 
				{
					// Requires an existing errors element carrying this attribute, parsed with the
					// strict lowercase XmlConvert rules.
					retVal = System.Xml.XmlConvert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["sendFatalErrorReports"].Value);
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["sendFatalErrorReports"].Value =
						XmlConvert.ToString(value);
				}
			}
		}
        
		/// <summary>
		/// Sets/gets whether to email service administrator on certain events.
		/// </summary>
		public static bool EmailAdministrator
		{
			get { 
				bool retVal;
				lock (syncRoot) 
				{
					// Like SendFatalErrorReports, this has no default and is parsed strictly.
					retVal = System.Xml.XmlConvert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["emailAdministrator"].Value);
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["emailAdministrator"].Value =
						XmlConvert.ToString(value);
				}
			}
		}
		
		/// <summary>
		/// Gets the DNS domain name portion of the hostname of the server this service is running on.
		/// </summary>
		public static string DnsDomainName
		{
			get 
			{
				// Resolved through DNS once and then cached. The domain is everything after the
				// first dot of the host name: a name of the form host.a.b gives a.b. With no dot,
				// IndexOf returns -1, the start index becomes 0 and the whole host name is
				// returned.
				if(dnsDomainName == null) {
                    // GetHostEntry on localhost returns the local machine's name as the resolver
                    // reports it, which may or may not include a domain part.
                    string hostName = Dns.GetHostEntry("localhost").HostName;
                    dnsDomainName = hostName.Substring(
                        hostName.IndexOf(".") + 1, 
                        hostName.Length - (hostName.IndexOf(".") + 1));
				}
				return dnsDomainName;
			}
		}

		/// <summary>
		/// Sets/gets the email address of the administrator.
		/// </summary>
		public static string AdministratorEmail
		{
			get {
				string retVal;
				lock (syncRoot) 
				{
					// An empty stored address is replaced on every read by postmaster at
					// DnsDomainName. The replacement is never written back, so the file keeps the
					// empty value. The first such read also performs the DNS lookup while syncRoot
					// is held.
					retVal = xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["administratorEmail"].Value;
					//If no value has been specified, create a default one
					//by using "postmaster@<DNS domain name>"
					if(retVal.Length == 0) 
					{
						retVal = "postmaster@" + DnsDomainName;
					}
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["administratorEmail"].Value = 
						value;
				}
			}
		}

		/// <summary>
		/// Sets/gets wheter original content should be included in status notification messages.
		/// </summary>
		public static bool IncludeMessageData
		{
			get { 
				bool retVal;
				lock (syncRoot) 
				{
					// No default; the errors element and its includeMessageData attribute must
					// exist and hold lowercase true or false.
					retVal = System.Xml.XmlConvert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["includeMessageData"].Value);
				}
				return retVal;
			}
			set 
			{ 
				lock (syncRoot) 
				{
					xmlDoc.DocumentElement.SelectSingleNode("errors").Attributes["includeMessageData"].Value =
						XmlConvert.ToString(value);
				}
			}
		}

		/// <summary>
		/// Sets/gets wheter logging operations are enabled.
		/// </summary>
		public static bool EnableLogging
		{
			get
			{
				XmlElement addElement;
				XmlAttribute addAttribute;
				bool retVal;
				lock (syncRoot)
				{
					// Both logging accessors recreate the logging element when it is missing
					// before touching its attribute. They therefore work even if the element was
					// removed after LoadXml added it. enableLogging defaults to false.
					if(xmlDoc.DocumentElement.SelectSingleNode("logging") == null)
					{
						addElement = xmlDoc.CreateElement("logging");
						xmlDoc.DocumentElement.AppendChild(addElement);
					}
					if(xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["enableLogging"] == null)
					{
						addAttribute = xmlDoc.CreateAttribute("enableLogging");
						addAttribute.Value = "false";
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes.Append(addAttribute);
						return false;
					}
					retVal = System.Convert.ToBoolean(
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["enableLogging"].Value);
				}
				return retVal;
			}
			set
			{
				XmlElement addElement;
				XmlAttribute addAttribute;
				lock (syncRoot)
				{
					if(xmlDoc.DocumentElement.SelectSingleNode("logging") == null)
					{
						addElement = xmlDoc.CreateElement("logging");
						xmlDoc.DocumentElement.AppendChild(addElement);
					}

					if(xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["enableLogging"] == null)
					{
						addAttribute = xmlDoc.CreateAttribute("enableLogging");
						addAttribute.Value = XmlConvert.ToString(value);
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes.Append(addAttribute);
					}
					else
					{
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["enableLogging"].Value = 
							XmlConvert.ToString(value);
					}
				}
			}
		}

		/// <summary>
		/// Sets/gets the connection string to be used when connecting to the SQL Server logging database.
		/// </summary>
		public static string SqlConnectionString
		{
			get
			{
				XmlElement addElement;
				XmlAttribute addAttribute;
				string retVal;
				lock (syncRoot)
				{
					if(xmlDoc.DocumentElement.SelectSingleNode("logging") == null)
					{
						addElement = xmlDoc.CreateElement("logging");
						xmlDoc.DocumentElement.AppendChild(addElement);
					}
					// A missing connection string is added as an empty attribute, and an empty
					// string, not null, is returned, so callers can test the length to decide
					// whether a database is configured.
					if(xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["sqlConnectionString"] == null)
					{
						addAttribute = xmlDoc.CreateAttribute("sqlConnectionString");
						addAttribute.Value = String.Empty;
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes.Append(addAttribute);
						return String.Empty;
					}
					retVal = xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["sqlConnectionString"].Value;
				}
				return retVal;
			}
			set
			{
				XmlElement addElement;
				XmlAttribute addAttribute;
				lock (syncRoot)
				{
					if(xmlDoc.DocumentElement.SelectSingleNode("logging") == null)
					{
						addElement = xmlDoc.CreateElement("logging");
						xmlDoc.DocumentElement.AppendChild(addElement);
					}

					if(xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["sqlConnectionString"] == null)
					{
						addAttribute = xmlDoc.CreateAttribute("sqlConnectionString");
						addAttribute.Value = value;
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes.Append(addAttribute);
					}
					else
					{
						xmlDoc.DocumentElement.SelectSingleNode("logging").Attributes["sqlConnectionString"].Value = 
							value;
					}
				}
			}
		}

        /// <summary>
        /// Sets/gets the maximum number of pop3 or smtp (outbound) connections allowed.
        /// </summary>
		public static int MaximumOutboundConnections
		{
			get 
			{ 
				XmlAttribute addAttribute;
				int retVal;
				lock (syncRoot) 
				{
                    // Stored on the download element as maxConnections and defaults to 5 when
                    // absent. Convert.ToInt32 throws on non-numeric text.
                    if (xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["maxConnections"] == null)
					{
                        addAttribute = xmlDoc.CreateAttribute("maxConnections");
						addAttribute.Value = "5";
						xmlDoc.DocumentElement.SelectSingleNode("download").Attributes.Append(addAttribute);
						return 5;
					}
                    retVal = Convert.ToInt32(
                        xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["maxConnections"].Value);
				}
				return retVal;
			}
			set 
			{ 
				XmlAttribute addAttribute;
				lock (syncRoot) 
				{
                    if (xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["maxConnections"] == null)
					{
                        addAttribute = xmlDoc.CreateAttribute("maxConnections");
						addAttribute.Value = XmlConvert.ToString(value);
						xmlDoc.DocumentElement.SelectSingleNode("download").Attributes.Append(addAttribute);
					}
					else
					{
                        xmlDoc.DocumentElement.SelectSingleNode("download").Attributes["maxConnections"].Value = 
							XmlConvert.ToString(value);
					}
				}
			}
		}

        /// <summary>
        /// Gets a list of names of message headers to examine for recipient information. Whatever
        /// value is contained in the first existing header seen wins. The name of this property implies
        /// names but the storage space is optimized to be used as a hash set since we're primarily interested
        /// in .Contains for header names.
        /// You may add/remove header names using the Add/Remove methods.
        /// </summary>
        public static Dictionary<string, string> CustomRecipientHeaders
        {
            get
            {
                // Returns the live dictionary, not a copy. Callers add and remove names on it
                // directly, and only its keys are used. WriteXml rewrites the
                // customRecipientHeaders node from these keys. The default comparer is
                // case-sensitive, so names differing only in case are separate keys. LoadXml and
                // WriteXml lock on the dictionary object itself while using it.
                return customRecipientHeaders;
            }
        }

        /// <summary>
        /// Show or hide the tray icon's balloon tooltips.
        /// </summary>
        public static bool ShowBalloon
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    // The general element is created on demand, and showBalloon then defaults to
                    // true.
                    if (xmlDoc.DocumentElement.SelectSingleNode("general") == null)
                    {
                        addElement = xmlDoc.CreateElement("general");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }
                    if (xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["showBalloon"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("showBalloon");
                        addAttribute.Value = "true";
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes.Append(addAttribute);
                        return true;
                    }
                    retVal = System.Convert.ToBoolean(
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["showBalloon"].Value);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("general") == null)
                    {
                        addElement = xmlDoc.CreateElement("general");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["showBalloon"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("showBalloon");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["showBalloon"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this is the first time we've been run. This property is used
        /// as a way to tell whether we're running normally or after an install/upgrade.
        /// </summary>
        public static bool IsFirstRun
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("general") == null)
                    {
                        addElement = xmlDoc.CreateElement("general");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }
                    // A missing isFirstRun attribute reads as true and is added with that value.
                    // The flag only becomes false once a caller sets it and WriteXml saves the
                    // file, so repeated runs stay first runs until then.
                    if (xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["isFirstRun"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("isFirstRun");
                        addAttribute.Value = "true";
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes.Append(addAttribute);
                        return true;
                    }
                    retVal = System.Convert.ToBoolean(
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["isFirstRun"].Value);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("general") == null)
                    {
                        addElement = xmlDoc.CreateElement("general");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["isFirstRun"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("isFirstRun");
                        addAttribute.Value = XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("general").Attributes["isFirstRun"].Value =
                            XmlConvert.ToString(value);
                    }
                }
            }
        }

		/// <summary>
		/// List of configured pop3 mailboxes.
		/// </summary>
		public static Pop3MailboxCollection Mailboxes
		{
			// Live collection, filled and sorted by LoadXml and written back by WriteXml. Both
			// methods lock on this collection object while using it.
			get {return mailboxes;}
		}

		/// <summary>
		/// Download hours.
		/// </summary>
		public static DownloadHourCollection DownloadHours
		{
			// Live collection filled by LoadXml and written back by WriteXml. Both methods lock on
			// this collection object while using it.
			get {return downloadHours;}
		}

        /// <summary>
        /// Whether automatic updates are enabled or disabled.
        /// </summary>
        public static bool AutoUpdateEnabled
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    // Every autoUpdate accessor recreates the autoUpdate element if it is missing.
                    // enabled is stored through XmlConvert, read strictly, and defaults to true.
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["enabled"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("enabled");
                        addAttribute.Value = System.Xml.XmlConvert.ToString(true);
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                        return true;
                    }
                    retVal = System.Xml.XmlConvert.ToBoolean(xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["enabled"].Value);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["enabled"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("enabled");
                        addAttribute.Value = System.Xml.XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["enabled"].Value =
                            System.Xml.XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// Whether the service manager can execute the autoupdate interval check or not.
        /// </summary>
        public static bool AutoUpdateServiceManagerEnabled
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                bool retVal;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    // Same pattern as AutoUpdateEnabled for the serviceManagerEnabled attribute,
                    // also defaulting to true.
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["serviceManagerEnabled"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("serviceManagerEnabled");
                        addAttribute.Value = System.Xml.XmlConvert.ToString(true);
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                        return true;
                    }
                    retVal = System.Xml.XmlConvert.ToBoolean(xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["serviceManagerEnabled"].Value);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["serviceManagerEnabled"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("serviceManagerEnabled");
                        addAttribute.Value = System.Xml.XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["serviceManagerEnabled"].Value =
                            System.Xml.XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// The last time the autoupdate check was run. Null if never run before.
        /// </summary>
        public static DateTime? AutoUpdateTimerLastStartTime
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                DateTime? retVal;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    // Two cases give null: an absent attribute, which is added with an empty
                    // value, or an existing attribute whose value is empty. Any other value is
                    // parsed as an XML date-time and converted to local time, and text that is not
                    // a valid date-time throws FormatException.
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("timerLastStartTime");
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                        return null;
                    }

                    if (string.IsNullOrEmpty(xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"].Value))
                    {
                        return null;
                    }

                    retVal = XmlConvert.ToDateTime(xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"].Value, XmlDateTimeSerializationMode.Local);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    // Writing null never removes the attribute; it stores an empty value, which
                    // the getter reads back as null. A non-null time is written in XML date-time
                    // form in local mode, so reading it back through the getter gives the same
                    // moment.
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("timerLastStartTime");
                        if (value.HasValue)
                        {
                            addAttribute.Value = XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Local);
                        }
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                    }
                    else if (value.HasValue)
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"].Value = XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Local);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["timerLastStartTime"].Value = string.Empty;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the interval in days for when to run the autoupdate check.
        /// </summary>
        public static int AutoUpdateInterval
        {
            get
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                int retVal;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }
                     
                    // The interval is counted in days, and a missing value is stored and returned
                    // as 7.
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["interval"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("interval");
                        addAttribute.Value = "7";
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                        return 7;
                    }
                    retVal = System.Xml.XmlConvert.ToInt32(xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["interval"].Value);
                }
                return retVal;
            }
            set
            {
                XmlElement addElement;
                XmlAttribute addAttribute;
                lock (syncRoot)
                {
                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate") == null)
                    {
                        addElement = xmlDoc.CreateElement("autoUpdate");
                        xmlDoc.DocumentElement.AppendChild(addElement);
                    }

                    if (xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["interval"] == null)
                    {
                        addAttribute = xmlDoc.CreateAttribute("interval");
                        addAttribute.Value = System.Xml.XmlConvert.ToString(value);
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes.Append(addAttribute);
                    }
                    else
                    {
                        xmlDoc.DocumentElement.SelectSingleNode("autoUpdate").Attributes["interval"].Value =
                            System.Xml.XmlConvert.ToString(value);
                    }
                }
            }
        }

        /// <summary>
        /// If AutoUpdateTimerLastStartTime has a date and time, calculate the time elapsed since the last check.
        /// </summary>
        public static TimeSpan AutoUpdateIntervalElapsed
        {
            get
            {
                TimeSpan retVal;
                // Worked example with an interval of 7: a last start 3 days ago gives a 3-day
                // span. A start 10 days ago exceeds the interval and gives zero. A start in the
                // future gives a negative span and also zero. Zero therefore means either that no
                // check has run, that the interval has passed, or that the stored time is ahead of
                // the clock.
                if (AutoUpdateTimerLastStartTime != null)
                {
                    retVal = DateTime.Now - AutoUpdateTimerLastStartTime.Value;
                    if (retVal.TotalMilliseconds > 0 && retVal.TotalDays <= AutoUpdateInterval)
                        return retVal;
                    else
                        return TimeSpan.Zero;
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

		/// <summary>
		/// Loads the xml for the service.
		/// </summary>
		public static void LoadXml()
		{
			// Runs under syncRoot and replaces xmlDoc outright, then rebuilds every in-memory
			// collection from the new document. A reload therefore discards any setter changes
			// that WriteXml has not yet saved.
			lock (syncRoot)
			{
				// This is the same folder as ApplicationSettingsFolder, built by concatenation
				// rather than Path.Combine, and the file inside it is Configuration.xml.
				String base1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				String base2 = base1 + "\\FenriZa";
				String base3 = base2 + "\\Exchange Connector";
				String configFilePath = base3 + "\\Configuration.xml";
				
				//Create configuration file if it doesn't exist.
				if(!File.Exists(configFilePath))
				{
					// On first use the folder is created if needed, then the default document is
					// copied from a manifest resource embedded in this assembly. If the resource
					// name does not match, GetManifestResourceStream returns null and the
					// StreamReader constructor throws.
					if(!Directory.Exists(base3))
					{
						Directory.CreateDirectory(base3);
					}
					
					System.Reflection.Assembly assembly =
						System.Reflection.Assembly.GetExecutingAssembly();
					// The embedded text is copied unchanged into the new file, which is then
					// loaded from disk like any existing configuration.
					Stream stream = 
						assembly.GetManifestResourceStream("TELTANOR.ExchangeConnector.BusinessLogic.Configuration.xml");
					StreamReader reader = new StreamReader(stream);
					string xmlData = reader.ReadToEnd();
					reader.Close();
					StreamWriter writer = new StreamWriter(configFilePath);
					writer.Write(xmlData);
					writer.Close();
				}

				//Attempt to load the config file
				xmlDoc = new XmlDocument();
				// Load throws on malformed XML or an unreadable file. In that case xmlDoc is left
				// as the new empty document while the collections keep their previous contents.
				xmlDoc.Load(configFilePath);

				//Load download hours from XML
				XmlNode downloadHoursNode = xmlDoc.DocumentElement.SelectSingleNode("download/hours");
				//Clear existing download hours from in-memory collection.
				downloadHours.Clear();
				lock (downloadHours)
				{
					// Every child of download/hours must be an element carrying dayOfWeek,
					// hourOfDay and isDownloadHour. A comment node or a missing attribute throws
					// and stops the load, and a missing download/hours node throws before the
					// loop.
					foreach(XmlNode node in downloadHoursNode.ChildNodes)
					{
						// dayOfWeek is stored as the integer value of DayOfWeek, 0 for Sunday to 6
						// for Saturday. isDownloadHour goes through Convert.ToBoolean, so any
						// letter case is accepted.
						DayOfWeek dayOfWeek = (DayOfWeek)System.Convert.ToInt32(node.Attributes["dayOfWeek"].Value);
						int hourOfDay = System.Convert.ToInt32(node.Attributes["hourOfDay"].Value);
						bool isDownloadHour = System.Convert.ToBoolean(node.Attributes["isDownloadHour"].Value);
						downloadHours.Add(dayOfWeek, hourOfDay, isDownloadHour);
					}
				}

				//Load mailbox configuration.
				lock(mailboxes) 
				{
					// download/mailboxes must exist. If it does not, the load throws here after
					// the hours have already been replaced.
					XmlNode mailboxesNode = xmlDoc.DocumentElement.SelectSingleNode("download/mailboxes");
					//Clear existing mailboxes from in-memory collection.
					mailboxes.Clear();
					// Unlike the hours loop, this one skips non-element children such as comments.
					// Sort then orders the mailboxes using the mailbox type's own comparison.
					foreach(XmlNode node in mailboxesNode.ChildNodes)
					{
						//Ensure the node passed in is an element.
						if(node is XmlElement)
						{
							// Each mailbox reads its own settings from its element.
							Pop3Mailbox mailbox = new Pop3Mailbox();
							mailbox.LoadXml(node);
							mailboxes.Add(mailbox);
						}
					}
					//Sort them to put in configured order - to support running order.
					mailboxes.Sort();
				}

                //Load customRecipientHeaders configuration
                lock (customRecipientHeaders)
                {
                    // The dictionary is emptied before it is refilled, so a reload drops header
                    // names that were added in memory but never saved.
                    XmlNode customRecipientHeadersParentNode = xmlDoc.DocumentElement.SelectSingleNode("delivery");
                    customRecipientHeaders.Clear();

                    // The delivery element is created if absent so that customRecipientHeaders
                    // always has a parent. The other delivery accessors still need their own
                    // attributes in that element.
                    if (customRecipientHeadersParentNode == null)
                    {
                        customRecipientHeadersParentNode = xmlDoc.CreateElement("delivery");
                        xmlDoc.DocumentElement.AppendChild(customRecipientHeadersParentNode);
                    }

                    XmlNode customRecipientHeadersNode = xmlDoc.DocumentElement.
                        SelectSingleNode("delivery/customRecipientHeaders");
                    //Create customRecipientHeaders node if it doesn't exist and add default
                    //recipient-related headers that will be inspected
                    if (customRecipientHeadersNode == null)
                    {
                        //Create parent node
                        customRecipientHeadersNode = xmlDoc.CreateElement("customRecipientHeaders");
                        // A load without this node seeds it with three common recipient headers.
                        // They are added to the in-memory document only and reach the file when
                        // WriteXml next runs.
                        customRecipientHeadersParentNode.AppendChild(customRecipientHeadersNode);

                        //Create default header nodes
                        string[] defaultHeaderNames = new string[]
                        {
                            "Delivered-To",
                            "Envelope-To",
                            "X-Original-To"
                        };
                        foreach (string defaultHeaderName in defaultHeaderNames)
                        {
                            XmlElement defaultHeader = xmlDoc.CreateElement("header");
                            defaultHeader.SetAttribute("name", defaultHeaderName);
                            customRecipientHeadersNode.AppendChild(defaultHeader);
                        }
                    }

                    // Only header elements are counted. A name listed twice is kept once because
                    // ContainsKey guards Add, which would otherwise throw ArgumentException on a
                    // duplicate key. A header element without a name attribute throws.
                    foreach(XmlNode headerNode in customRecipientHeadersNode.ChildNodes)
                    {
                        if (headerNode.NodeType == XmlNodeType.Element && headerNode.Name == "header")
                        {
                            string headerName = headerNode.Attributes["name"].Value;
                            if (!customRecipientHeaders.ContainsKey(headerName))
                            {
                                customRecipientHeaders.Add(headerName, null);
                            }
                        }
                    }
                }

                //Load logging configuration
                if (xmlDoc.DocumentElement.SelectSingleNode("logging") == null)
                {
                    // A missing logging element is the one case where loading saves at once. The
                    // element is built with enableLogging false and an empty connection string,
                    // and WriteXml is called inside the same lock, which re-entrant Monitor
                    // locking allows. That save also writes out any recipient headers seeded
                    // above.
                    XmlElement addElement;
                    XmlAttribute enableLoggingAttribute;
                    XmlAttribute sqlConnectionStringAttribute;

                    addElement = xmlDoc.CreateElement("logging");
                    enableLoggingAttribute = xmlDoc.CreateAttribute("enableLogging");
                    enableLoggingAttribute.Value = "false";
                    sqlConnectionStringAttribute = xmlDoc.CreateAttribute("sqlConnectionString");
                    addElement.Attributes.Append(enableLoggingAttribute);
                    addElement.Attributes.Append(sqlConnectionStringAttribute);
                    xmlDoc.DocumentElement.AppendChild(addElement);
                    WriteXml(); //Save the configuration change
                }
			}
		}
		
		/// <summary>
		/// Saves the configuration to the xml file.
		/// </summary>
		public static void WriteXml()
		{
			// Each collection node is emptied and rebuilt from its in-memory collection, so the
			// collections, not the document, decide what is saved for hours, mailboxes and
			// recipient headers. Edits made directly to those nodes without matching collection
			// changes are overwritten.
			lock (syncRoot)
			{
				//Download hour collection---------------

				XmlNode downloadHoursNode =
					xmlDoc.DocumentElement.SelectSingleNode("download/hours");
				//Clear in-memory node.
				downloadHoursNode.RemoveAll();
				// RemoveAll above clears the node's attributes as well as its children, so
				// download/hours is saved with hour elements only.
				lock (downloadHours)
				{
					// Entries are written in the collection's enumeration order, one hour element
					// each.
					foreach(DownloadHour downloadHour in downloadHours)
					{
						XmlElement addElement = xmlDoc.CreateElement("hour");

						XmlAttribute hourOfDayAttribute = xmlDoc.CreateAttribute("hourOfDay");
                        hourOfDayAttribute.Value = downloadHour.HourOfDay.ToString();
						addElement.Attributes.Append(hourOfDayAttribute);

						XmlAttribute dayOfWeekAttribute = xmlDoc.CreateAttribute("dayOfWeek");
                        dayOfWeekAttribute.Value = ((int)downloadHour.DayOfWeek).ToString();
						addElement.Attributes.Append(dayOfWeekAttribute);

						XmlAttribute isDownloadHourAttribute = xmlDoc.CreateAttribute("isDownloadHour");
                        // Booleans are written in lower case and dayOfWeek as its integer value,
                        // matching what LoadXml parses and the text that SetPop3DownloadHour
                        // compares against.
                        isDownloadHourAttribute.Value = downloadHour.IsDownloadHour.ToString().ToLower();
						addElement.Attributes.Append(isDownloadHourAttribute);

						xmlDoc.DocumentElement.SelectSingleNode(
							"download/hours").AppendChild(addElement);
					}
				}

				//Mailbox collection---------------------

				XmlNode mailboxesNode = 
					xmlDoc.DocumentElement.SelectSingleNode("download/mailboxes");
				//Clear in-memory mailboxes.
				mailboxesNode.RemoveAll();
				//Add in-memory mailboxes.
				lock (mailboxes)
				{
					foreach(Pop3Mailbox mailbox in mailboxes)
					{
						// Each mailbox appends its own element to the emptied mailboxes node.
						mailbox.WriteXml(mailboxesNode);
					}
				}

                //Custom recipient header collection------------------

                XmlNode customRecipientHeadersNode =
                    xmlDoc.DocumentElement.SelectSingleNode("delivery/customRecipientHeaders");
                // This node must exist. LoadXml creates it when absent, and the static constructor
                // always runs LoadXml before any save.
                customRecipientHeadersNode.RemoveAll();
                lock (customRecipientHeaders)
                {
                    foreach (string headerName in customRecipientHeaders.Keys)
                    {
                        // One header element with a name attribute per key, the same shape LoadXml
                        // reads back.
                        XmlElement addElement = xmlDoc.CreateElement("header");
                        addElement.SetAttribute("name", headerName);
                        customRecipientHeadersNode.AppendChild(addElement);
                    }
                }


				//Write the config file from the xml doc.
				String base1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				// The path is rebuilt the same way LoadXml builds it, so the file saved here is
				// the one loaded there.
				String base2 = base1 + "\\FenriZa";
				String base3 = base2 + "\\Exchange Connector";
				String configFilePath = base3 + "\\Configuration.xml";
				// The first child of the document must be the XML declaration, or the cast throws
				// InvalidCastException. Its encoding is set to unicode to match the UTF-16
				// encoding given to the writer, so the saved file declares the encoding it
				// actually uses.
				XmlDeclaration xmlDeclare = (XmlDeclaration)xmlDoc.ChildNodes[0];
				xmlDeclare.Encoding = "unicode";
				using (XmlTextWriter textWriter = new XmlTextWriter(configFilePath,System.Text.Encoding.Unicode))
				{
					// Indentation changes only the layout. LoadXml reads the file the same way
					// because XmlDocument does not preserve whitespace by default.
					textWriter.Formatting = Formatting.Indented;
					xmlDoc.WriteTo(textWriter);
					textWriter.Flush();
					textWriter.Close();
				}
			}
		}

		/// <summary>
		/// Sets the value of a POP3 download hour.
		/// </summary>
		public static void SetPop3DownloadHour(DayOfWeek dayOfWeek, int hourOfDay, bool isDownloadHour)
		{
			// Updates both the in-memory collection entry and its matching XML node under syncRoot
			// but does not save, so WriteXml must follow for the change to reach the file.
			lock (syncRoot)
			{
				//Change the value in the memory collection.
				downloadHours[dayOfWeek, hourOfDay].IsDownloadHour = isDownloadHour;
				//Search the xml collection to see if the day/hour exists.
				foreach(XmlNode node in 
					xmlDoc.DocumentElement.SelectSingleNode("download/hours").ChildNodes)
				{
					// Matching is by exact text: hourOfDay 7 matches a stored 7 but not 07, and
					// dayOfWeek compares its integer form, for example Monday as 1. The first
					// match found is updated and the method returns.
					if(node.Attributes["hourOfDay"].Value == hourOfDay.ToString()) 
					{
						if(node.Attributes["dayOfWeek"].Value == ((int)dayOfWeek).ToString())
						{
							// Writes lowercase true or false, the same form WriteXml produces.
							node.Attributes["isDownloadHour"].Value = isDownloadHour.ToString().ToLower();
							return;
						}
					}
				}

				//If no existing configuration was found, add a new one.
				XmlElement addElement = xmlDoc.CreateElement("hour");
				
				// No node matched, so a new hour element is appended with the same attribute
				// layout WriteXml produces. WriteXml rebuilds this node from the collection
				// anyway, so the appended node matters only until the next save.
				XmlAttribute hourOfDayAttribute = xmlDoc.CreateAttribute("hourOfDay");
				hourOfDayAttribute.Value = hourOfDay.ToString();
				addElement.Attributes.Append(hourOfDayAttribute);
				
				XmlAttribute dayOfWeekAttribute = xmlDoc.CreateAttribute("dayOfWeek");
				dayOfWeekAttribute.Value = ((int)dayOfWeek).ToString();
				addElement.Attributes.Append(dayOfWeekAttribute);
				
				XmlAttribute isDownloadHourAttribute = xmlDoc.CreateAttribute("isDownloadHour");
				isDownloadHourAttribute.Value = isDownloadHour.ToString().ToLower();
                addElement.Attributes.Append(isDownloadHourAttribute);

				xmlDoc.DocumentElement.SelectSingleNode(
					"download/hours").AppendChild(addElement);
			}
		}
	}
}
