/*
 * Loads, upgrades and saves the application's XML configuration file as a single shared
 * AppSettings instance. Current loads the file once under a lock and a named system-wide mutex;
 * LoadSettings first runs Upgrade, which rewrites older file layouts in place, then deserializes
 * the result. RefreshSettings swaps in a freshly loaded instance, and SaveChanges writes an
 * instance back through a .bak copy that is restored if writing fails. Load and save failures are
 * logged and, once a configuration has been published, mailed as critical errors instead of being
 * thrown.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic.Settings
{
	using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
	using System;
	using System.Configuration;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Xml;
	using System.Xml.Serialization;
	using TELTANOR.Components.Telemetry;

	[XmlRoot("configuration")]
	public class AppSettings
	{
		/// <summary>
		/// Name of the system-wide mutex that every process using the same name must hold while it
		/// reads, upgrades or writes the configuration file.
		/// </summary>
		const string MutexGuid = "{44BFF404-2E05-4BA5-8679-514E259519F0}";


		/// <summary>
		/// The published instance. It stays null until the first load finishes and is replaced as a
		/// whole by RefreshSettings and by a first SaveChanges.
		/// </summary>
		private static AppSettings current;
		[NonSerialized]
		private static readonly object syncRoot = new object();
		private static string configurationFilePath;

		/// <summary>
		/// Per-instance cache for AppVersion; null means the running assembly version is used.
		/// </summary>
		private Version appVersion;

		[XmlElement("managementConsole")]
		public ManagementConsoleSection ManagementConsole { get; set; } = new ManagementConsoleSection();

		[XmlElement("deliveryFailures")]
		public DeliveryFailuresSection DeliveryFailures { get; set; } = new DeliveryFailuresSection();

		[XmlElement("download")]
		public DownloadSection Download { get; set; } = new DownloadSection();

		[XmlElement("delivery")]
		public DeliverySection Delivery { get; set; } = new DeliverySection();

		[XmlElement("logging")]
		public LoggingSection Logging { get; set; } = new LoggingSection();

		[XmlElement("autoUpdate")]
		public AutoUpdateSection AutoUpdate { get; set; } = new AutoUpdateSection();

		/// <summary>
		/// Private, so code outside the class gets an instance only through Current.
		/// </summary>
		private AppSettings()
		{
		}

		public static AppSettings Current
		{
			get
			{
				// Double-checked lock: the unlocked test keeps later reads cheap, and the second
				// test inside the lock stops two threads from both loading the file.
				if (current == null)
				{
					lock (syncRoot)
					{
						if (current == null)
						{
							var configuration = LoadSettings();
							// The instance is fully built before it is published, so a reader
							// outside the lock never sees a half-loaded configuration.
							Thread.MemoryBarrier();
							current = configuration;

							// Runs only on the first load, inside the lock and after current is
							// set. RefreshSettings does not call it again.
							Logger.Initialize();
						}
					}
				}

				return current;
			}
		}

		/// <summary>
		/// Notification emails are sent only when this is true, so failures during the very first
		/// load are logged but not mailed.
		/// </summary>
		private static bool HasLoadedConfiguration => current != null;

		private static string ConfigurationFilePath
		{
			get
			{
				if (configurationFilePath == null)
				{
					lock (syncRoot)
					{
						if (configurationFilePath == null)
						{
							// Computed once and cached, so a later change to the settings folder
							// does not move the configuration file.
							var filePath = Path.Combine(AppData.ApplicationSettingsFolder, "Configuration.xml");
							Thread.MemoryBarrier();
							configurationFilePath = filePath;
						}
					}
				}
				return configurationFilePath;
			}
		}

		private static string ConfigurationFileBackupPath => ConfigurationFilePath + ".bak";

		private static string UpgradeBackupFilePath
		{
			get
			{
				// The local time to the second keeps each upgrade backup name distinct. Two
				// upgrades in the same second would collide, and File.Copy without overwrite would
				// then throw an IOException.
				var fileName = string.Format(CultureInfo.InvariantCulture, "Configuration-v3-{0:yyyyMMddHHmmss}.xml", DateTime.Now);
				var filePath = Path.Combine(AppData.ApplicationSettingsFolder, fileName);
				return filePath;
			}
		}

		[XmlAttribute("version")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.ComponentModel.Browsable(false)]
		public string AppVersionSerializable
		{
			get
			{
				// AppVersion falls back to the assembly version, so this returns an empty string
				// only if AppVersion was explicitly set to null.
				if (AppVersion == null)
					return string.Empty;

				return AppVersion.ToString();
			}

			set
			{
				// An empty or missing attribute leaves AppVersion unset, so the getter falls back
				// to the running assembly version.
				if (!string.IsNullOrEmpty(value))
					AppVersion = new Version(value);
			}
		}

		internal static Version AssemblyVersion
		{
			get
			{
				// This is the version of the assembly holding this class. Upgrade compares file
				// versions against it, and SaveChanges stamps it into the file.
				var assembly = Assembly.GetExecutingAssembly();
				var assemblyName = assembly.GetName();

				var assemblyVersion = assemblyName.Version;
				return assemblyVersion;
			}
		}

		[XmlIgnore]
		public Version AppVersion
		{
			get
			{
				if (appVersion == null)
				{
					lock (syncRoot)
					{
						if (appVersion == null)
						{
							var version = AssemblyVersion;
							Thread.MemoryBarrier();
							appVersion = version;
						}
					}
				}
				return appVersion;
			}

			set => appVersion = value;
		}

		/// <summary>
		/// Read from the application's appSettings on every access. A missing key converts to
		/// false, while a value other than a boolean string throws FormatException.
		/// </summary>
		public static bool LingerOption => Convert.ToBoolean(ConfigurationManager.AppSettings["LingerOption"], CultureInfo.InvariantCulture);
		public static bool ForceTls12 => Convert.ToBoolean(ConfigurationManager.AppSettings["ForceTls12"], CultureInfo.InvariantCulture);

		[XmlElement("administratorEmail")]
		public string AdministratorEmail { get; set; }

		private void SetDefaultValues()
		{
			// Called only for a brand-new configuration, so defaults never overwrite values that
			// came from a file.
			this.Delivery.CustomRecipientHeaders.SetDefaultValues();
			this.Download.Hours.SetDefaultValues();
			this.DeliveryFailures.RejectedMessages.SmtpResponseCodes.SetDefaultValues();
		}

		public static void RefreshSettings()
		{
			// The reload is serialized with first loads and saves by the same lock. If reading
			// fails, LoadSettings returns the current instance, so the settings in use are kept.
			lock (syncRoot)
			{
				var settings = LoadSettings();
				Thread.MemoryBarrier();
				current = settings;
			}
		}

		private static AppSettings LoadSettings()
		{
			AppSettings configuration = null;

			try
			{
				using (var mutex = new Mutex(false, MutexGuid, out var _))
				{
					// Blocks without a time limit until no other process holds the mutex.
					mutex.WaitOne(Timeout.Infinite, false);
					try
					{
						// The settings folder is created before the file is checked, so a first
						// run with no folder falls through to the defaults rather than failing.
						AppData.EnsureFolderExists();

						if (File.Exists(ConfigurationFilePath))
						{
							// Upgrade runs before deserializing because the serializer only
							// understands the current layout. Both steps run while this mutex is
							// held.
							Upgrade();

							using (var fileStream = new FileStream(ConfigurationFilePath, FileMode.Open, FileAccess.Read))
							using (var xmlReader = new XmlTextReader(fileStream))
							{
								// With no resolver, DTDs and external entities named in the file
								// are not fetched while reading.
								xmlReader.XmlResolver = null;
								var xmlSerializer = new XmlSerializer(typeof(AppSettings));
								configuration = (AppSettings)xmlSerializer.Deserialize(xmlReader);
							}
						}
					}
					finally
					{
						// Released on every path, so a file that fails to load does not leave the mutex owned.
						mutex.ReleaseMutex();
					}
					mutex.Close();
				}
			}
			catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
			{
				// Malformed XML, and serializer errors (which XmlSerializer reports as
				// InvalidOperationException), are treated as a corrupt file.
				var message = Properties.Resources.CorruptFileErrorMessageFormat("configuration", ConfigurationFilePath);
				Logger.LogException(message, ex);

				if (HasLoadedConfiguration)
					EmailNotification.Send(Properties.Resources.CriticalErrorEmailSubject,
						message, ex, true);
			}
			catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
			{
				var message = Properties.Resources.IOFileReadErrorMessageFormat("configuration", ConfigurationFilePath);
				Logger.LogException(message, ex);

				if (HasLoadedConfiguration)
					EmailNotification.Send(Properties.Resources.CriticalErrorEmailSubject,
						message, ex, true);
			}

			// A file that could not be read keeps the settings already loaded, so a later save does not
			// write the defaults over it; only a first load falls back to the defaults.
			if (configuration == null)
				configuration = current;

			// Reached only when no file exists or the first load failed; a fresh instance then
			// gets its default collections.
			if (configuration == null)
			{
				configuration = new AppSettings();
				configuration.SetDefaultValues();
			}

			// A configuration that loaded with an empty download hours list gets the default
			// hours, whether it came from the file or from the current instance.
			if (configuration.Download.Hours.Count == 0)
				configuration.Download.Hours.SetDefaultValues();

			return configuration;
		}

		private static void Upgrade()
		{
			var document = new XmlDocument();
			// Same as when reading: external references in the file are not resolved.
			document.XmlResolver = null;
			document.Load(ConfigurationFilePath);

			var configurationElement = document.DocumentElement;

			if (configurationElement != null)
			{
				var versionAttribute = configurationElement.Attributes["version"];

				Version version;
				// A missing or empty version counts as 0.0, so a file without a version goes
				// through the full v3 to v4 move. For example, "3.5" gives major 3 and takes the
				// first branch, while "4.1" takes the second.
				if (!string.IsNullOrEmpty(versionAttribute?.Value))
					version = new Version(versionAttribute.Value);
				else
					version = new Version(0, 0);

				// A file whose version is 4.2.3 or later but still older than the assembly matches
				// neither inner branch, so it is only saved back unchanged with its old version.
				if (versionAttribute == null || versionAttribute.Value == null || version < AssemblyVersion)
				{
					// This must run before any element is changed, so the backup holds the
					// untouched v3 file.
					if (version.Major < 4)
					{
						// copy current configuration file to a backup before upgrading it
						File.Copy(ConfigurationFilePath, UpgradeBackupFilePath);

						// Appending an attribute with an existing name replaces it, so the file
						// ends up carrying the running assembly version.
						versionAttribute = document.CreateAttribute("version");
						versionAttribute.Value = AssemblyVersion.ToString();
						configurationElement.Attributes.Append(versionAttribute);

						// logging
						var loggingElement = configurationElement.SelectSingleNode("logging") as XmlElement;
						if (loggingElement != null)
						{
							// A missing attribute converts to false, as it does in every
							// Convert.ToBoolean call below.
							var loggingEnabled = Convert.ToBoolean(loggingElement.Attributes["enableLogging"]?.Value, CultureInfo.InvariantCulture);
							var sqlConnectionString = loggingElement.Attributes["sqlConnectionString"]?.Value;

							// create new sqlServer element
							var sqlServerElement = document.CreateElement("sqlServer");
							sqlServerElement.SetAttribute("enabled", XmlConvert.ToString(loggingEnabled));
							sqlServerElement.SetAttribute("connectionString", sqlConnectionString);

							// move the old attributes into the new sqlServer element
							loggingElement.Attributes.RemoveAll();
							loggingElement.AppendChild(sqlServerElement);

							// The element is already a child, so this moves it to the end of the
							// configuration element.
							configurationElement.AppendChild(loggingElement);
						}

						// general
						if (configurationElement.SelectSingleNode("general") is XmlElement generalElement)
						{
							var showBalloon = Convert.ToBoolean(generalElement.Attributes["showBalloon"]?.Value, CultureInfo.InvariantCulture);
							var isFirstRun = Convert.ToBoolean(generalElement.Attributes["isFirstRun"]?.Value, CultureInfo.InvariantCulture);

							var managementConsoleElement = document.CreateElement("managementConsole");
							managementConsoleElement.SetAttribute("showBalloon", XmlConvert.ToString(showBalloon));
							managementConsoleElement.SetAttribute("isFirstRun", XmlConvert.ToString(isFirstRun));
							configurationElement.AppendChild(managementConsoleElement);

							// The general element is dropped after its two flags are copied to
							// managementConsole.
							configurationElement.RemoveChild(generalElement);
						}

						// delivery
						if (configurationElement.SelectSingleNode("delivery") is XmlElement deliveryElement)
						{
							// Every upgraded delivery section is set to ignore SMTP SSL trust
							// errors.
							deliveryElement.SetAttribute("smtpIgnoreSslTrust", XmlConvert.ToString(true));

							var deliverToFolder = Convert.ToBoolean(deliveryElement.Attributes["deliverToFolder"]?.Value, CultureInfo.InvariantCulture);
							var deliveryFolder = deliveryElement.Attributes["folder"]?.Value;

							var folderDeliveryElement = document.CreateElement("folderDelivery");
							folderDeliveryElement.SetAttribute("enabled", XmlConvert.ToString(deliverToFolder));
							folderDeliveryElement.SetAttribute("folderPath", deliveryFolder);
							deliveryElement.AppendChild(folderDeliveryElement);

							deliveryElement.RemoveAttribute("deliverToFolder");
							deliveryElement.RemoveAttribute("folder");

							// delivery failures
							var deleteRejectedMessages = Convert.ToBoolean(deliveryElement.Attributes["deleteRejectedMessages"]?.Value, CultureInfo.InvariantCulture);
							var rejectedMessagesElement = document.CreateElement("rejectedMessages");
							rejectedMessagesElement.SetAttribute("deleteRejectedMessages", XmlConvert.ToString(deleteRejectedMessages));

							var smtpResponseCodesElement = document.CreateElement("smtpResponseCodes");
							var smtpResponseCodes = new SmtpResponseCodeCollection();
							// The new rejectedMessages section starts with the default SMTP
							// response codes, one responseCode element for each.
							smtpResponseCodes.SetDefaultValues();
							foreach (var smtpResponseCode in smtpResponseCodes)
							{
								var responseCodeElement = document.CreateElement("responseCode");
								responseCodeElement.InnerText = smtpResponseCode;
								smtpResponseCodesElement.AppendChild(responseCodeElement);
							}
							rejectedMessagesElement.AppendChild(smtpResponseCodesElement);

							var deliveryFailuresElement = document.CreateElement("deliveryFailures");
							deliveryFailuresElement.AppendChild(rejectedMessagesElement);
							configurationElement.AppendChild(deliveryFailuresElement);

							deliveryElement.RemoveAttribute("deleteRejectedMessages");

							// custom recipient headers
							if (deliveryElement.SelectSingleNode("customRecipientHeaders") is XmlElement customRecipientHeadersElement)
							{
								// Each header's name attribute becomes the element's text, and the
								// attribute is removed even when it was missing.
								var headersElements = customRecipientHeadersElement.SelectNodes("header")
									?.OfType<XmlElement>();

								if (headersElements != null)
									foreach (var headerElement in headersElements)
									{
										var value = headerElement.Attributes?["name"]?.Value;
										if (value != null)
											headerElement.InnerText = value;
										headerElement.RemoveAttribute("name");
									}
							}
						}

						// autoUpdate
						if (configurationElement.SelectSingleNode("autoUpdate") is XmlElement autoUpdateElement)
							autoUpdateElement.RemoveAttribute("serviceManagerEnabled");

						// errors
						var appendDeliveryFailureHeader = false;
						var appendDeliveryFailureSubject = false;
						if (configurationElement.SelectSingleNode("errors") is XmlElement errorsElement)
						{
							var sendFatalErrorReports = Convert.ToBoolean(errorsElement.Attributes["sendFatalErrorReports"]?.Value, CultureInfo.InvariantCulture);

							// The logging element exists only if the file had one; otherwise one
							// is created to hold sendFatalErrorReports.
							if (loggingElement == null)
							{
								loggingElement = document.CreateElement("logging");
								configurationElement.AppendChild(loggingElement);
							}
							loggingElement.SetAttribute("sendFatalErrorReports", XmlConvert.ToString(sendFatalErrorReports));

							var administratorEmail = errorsElement.Attributes["administratorEmail"]?.Value;
							var administratorEmailElement = document.CreateElement("administratorEmail");
							if (administratorEmail != null)
								administratorEmailElement.InnerText = administratorEmail;

							// An administratorEmail element is added even when the old attribute
							// was missing, leaving it empty.
							configurationElement.AppendChild(administratorEmailElement);

							// Normally created by the delivery step above; created here only when
							// the file had no delivery section.
							if (configurationElement.SelectSingleNode("deliveryFailures") is not XmlElement deliveryFailuresElement)
							{
								deliveryFailuresElement = document.CreateElement("deliveryFailures");
								configurationElement.AppendChild(deliveryFailuresElement);
							}

							var emailAdministrator = Convert.ToBoolean(errorsElement.Attributes["emailAdministrator"]?.Value, CultureInfo.InvariantCulture);
							var includeMessageData = Convert.ToBoolean(errorsElement.Attributes["includeMessageData"]?.Value, CultureInfo.InvariantCulture);
							appendDeliveryFailureHeader = Convert.ToBoolean(errorsElement.Attributes["appendDeliveryFailureHeader"]?.Value, CultureInfo.InvariantCulture);
							appendDeliveryFailureSubject = Convert.ToBoolean(errorsElement.Attributes["appendDeliveryFailureSubject"]?.Value, CultureInfo.InvariantCulture);

							deliveryFailuresElement.SetAttribute("emailAdministrator", XmlConvert.ToString(emailAdministrator));
							deliveryFailuresElement.SetAttribute("includeMessageData", XmlConvert.ToString(includeMessageData));
							// The element is already a child, so this only moves it to the end.
							configurationElement.AppendChild(deliveryFailuresElement);

							configurationElement.RemoveChild(errorsElement);
						}

						// download
						if (configurationElement.SelectSingleNode("download") is XmlElement downloadElement)
						{
							// mailboxes
							var mailboxElements = downloadElement.SelectNodes("mailboxes/mailbox")
								?.OfType<XmlElement>();

							if (mailboxElements != null)
								foreach (var mailboxElement in mailboxElements)
								{
									// Each recipient's text moves into its name attribute, and the
									// text is cleared.
									foreach (var fallbackRecipientElement in mailboxElement.SelectNodes("recipients/recipient"))
									{
										var element = (XmlElement)fallbackRecipientElement;
										element.SetAttribute("name", element.InnerText);
										element.InnerText = null;
									}

									// Every upgraded mailbox is set to ignore SSL trust errors.
									mailboxElement.SetAttribute("ignoreSslTrust", XmlConvert.ToString(true));

									mailboxElement.SetAttribute("appendDeliveryFailureHeader", XmlConvert.ToString(appendDeliveryFailureHeader));
									mailboxElement.SetAttribute("appendDeliveryFailureSubject", XmlConvert.ToString(appendDeliveryFailureSubject));

									// GetAttribute returns an empty string for a missing
									// attribute, so a mailbox without it is set not to use
									// fallback recipients.
									var unableToDetectRecipientValue = mailboxElement.GetAttribute("unableToDetectRecipient");
									if (!string.IsNullOrEmpty(unableToDetectRecipientValue))
									{
										// the recipient used when none could be detected becomes a fallback recipient
										mailboxElement.SetAttribute("useFallbackRecipients", XmlConvert.ToString(true));

										var fallbackRecipientsElement = document.CreateElement("fallbackRecipients");
										var fallbackRecipientElement = document.CreateElement("recipient");
										fallbackRecipientElement.SetAttribute("name", unableToDetectRecipientValue);
										fallbackRecipientsElement.AppendChild(fallbackRecipientElement);

										mailboxElement.AppendChild(fallbackRecipientsElement);
									}
									else
									{
										// no recipient to fall back on
										mailboxElement.SetAttribute("useFallbackRecipients", XmlConvert.ToString(false));
									}
									mailboxElement.RemoveAttribute("unableToDetectRecipient");
								}

							// hours
							foreach (XmlNode node in downloadElement.SelectNodes("hours/hour"))
								if (node is XmlElement hourElement)
								{
									// Numeric days become enum names, for example "0" becomes
									// "Sunday" and "1" becomes "Monday".
									var dayOfWeek = (DayOfWeek)Convert.ToInt32(hourElement.Attributes["dayOfWeek"].Value, CultureInfo.InvariantCulture);
									hourElement.SetAttribute("dayOfWeek", dayOfWeek.ToString());
								}
						}
					}
					else if (version < new Version(4, 2, 3))
					{
						if (configurationElement.SelectSingleNode("download") is XmlElement downloadElement)
						{
							var mailboxElements = downloadElement.SelectNodes("mailboxes/mailbox")?.OfType<XmlElement>();
							if (mailboxElements != null)
								foreach (var mailboxElement in mailboxElements)
								{
									// A true ssl attribute becomes sslMode Explicit; anything
									// else, including a missing attribute, becomes Disabled. The
									// old ssl attribute is left in place.
									var ssl = Convert.ToBoolean(mailboxElement.Attributes["ssl"]?.Value, CultureInfo.InvariantCulture);
									if (ssl)
										mailboxElement.SetAttribute("sslMode", SslMode.Explicit.ToString());
									else
										mailboxElement.SetAttribute("sslMode", SslMode.Disabled.ToString());
								}
						}
						// Only this branch and the v3 branch raise the version, so files in the
						// range the branches skip keep their old number.
						configurationElement.SetAttribute("version", AssemblyVersion.ToString());
					}

					// The upgraded document is written back before the caller deserializes it, so
					// the upgrade runs once per file.
					document.Save(ConfigurationFilePath);
				}
			}
		}

		public void SaveChanges()
		{
			Logger.LogVerbose("Saving configuration...");

			// The lock stops two saves or a save and a reload in this process from interleaving;
			// the mutex does the same across processes.
			lock (syncRoot)
			{
				try
				{
					using (var mutex = new Mutex(false, MutexGuid, out var _))
					{
						mutex.WaitOne(Timeout.Infinite, false);

						// if we haven't loaded the configuration yet, do it, since we don't want to overwrite it with the defaults
						if (current == null)
						{
							var configuration = this;
							Thread.MemoryBarrier();
							current = configuration;
						}

						// must clear the app version since it's the header from this configuration which we'll save now, not the originally-loaded one
						appVersion = null;

						try
						{
							// backup
							if (File.Exists(ConfigurationFilePath))
								File.Copy(ConfigurationFilePath, ConfigurationFileBackupPath, true);

							// save the new configuration
							using (var fileStream = new FileStream(ConfigurationFilePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough))
							using (var xmlWriter = new XmlTextWriter(fileStream, System.Text.Encoding.Unicode))
							{
								xmlWriter.IndentChar = '\t';
								xmlWriter.Indentation = 1;
								xmlWriter.Formatting = Formatting.Indented;

								var namespaces = new XmlSerializerNamespaces();
								// An empty prefix mapped to no namespace keeps the serializer from
								// adding the xsi and xsd declarations to the root.
								namespaces.Add(string.Empty, string.Empty);

								var xmlSerializer = new XmlSerializer(typeof(AppSettings));
								// FileMode.Create has already truncated the file, so a failure
								// here leaves it partly written until the catch below copies the
								// backup back.
								xmlSerializer.Serialize(xmlWriter, this, namespaces);

								xmlWriter.Flush();
								xmlWriter.Close();
							}

							// delete the backup now that the save succeeded
							try
							{
								// The backup is removed only after a complete write. A failure to
								// delete it is ignored because the new file is already good.
								if (File.Exists(ConfigurationFileBackupPath))
									File.Delete(ConfigurationFileBackupPath);
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
							}
						}
						catch
						{
							// if the save failed, overwrite the possibly corrupted save file with the previous version
							try
							{
								// If there was no previous file to back up, this copy fails and is
								// ignored.
								File.Copy(ConfigurationFileBackupPath, ConfigurationFilePath, true);
							}
							catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
							{
							}

							// The mutex is released before rethrowing so other processes are not
							// left waiting. The outer handlers then log the error.
							mutex.ReleaseMutex();
							throw;
						}

						// release the mutex and we are done
						mutex.ReleaseMutex();
						mutex.Close();
					}
				}
				catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
				{
					// Reached for XML serialization errors raised while writing this instance.
					var message = Properties.Resources.CorruptFileSavingErrorMessageFormat("configuration", ConfigurationFilePath);
					Logger.LogException(message, ex);

					// Corrupt-save errors are always submitted as alert telemetry.
					var report = new TelemetryReport(TelemetryReportSeverity.Alert, false, ex, true);

					TelemetryService.Current.Submit(report);

					// if we've already loaded the configuration, send a critical error notification
					if (HasLoadedConfiguration)
						EmailNotification.Send(Properties.Resources.CriticalErrorEmailSubject,
							message, ex, true);
				}
				catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
				{
					// Reached for mutex, file access and other errors raised while saving.
					var message = Properties.Resources.IOFileWriteErrorMessageFormat("configuration", ConfigurationFilePath);
					Logger.LogException(message, ex);

					// disk-related exceptions happen in normal situations, but other exception types are a problem for us, so report those
					if (ex is not IOException && ex is not UnauthorizedAccessException)
					{
						// Only errors other than IOException and UnauthorizedAccessException are
						// submitted as telemetry; those two disk errors are only logged and
						// mailed.
						var report = new TelemetryReport(TelemetryReportSeverity.Alert, false, ex, true);

						TelemetryService.Current.Submit(report);
					}

					// if we've already loaded the configuration, send a critical error notification
					if (HasLoadedConfiguration)
						EmailNotification.Send(Properties.Resources.CriticalErrorEmailSubject,
							message, ex, true);
				}
			}

			// Written after the lock is left, including when a save error was caught and reported
			// above.
			Logger.LogInfo("Configuration saved successfully.");
		}
	}
}
