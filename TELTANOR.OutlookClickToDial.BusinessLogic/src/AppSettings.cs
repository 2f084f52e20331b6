using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using static System.Environment;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32;

namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
	/// <summary>
	///   Stores the static application settings on the local computer.
	/// </summary>
	public class AppSettings
	{
		private const string MutexGuid = "{AF854C8E-11C7-4981-A510-90F442A9C980}";

		/// <summary>
		///   The name of the <c>callto</c> protocol registry key.
		/// </summary>
		private const string CallToProtocolKeyName = @"callto";
		/// <summary>
		///   The name of the <c>tel</c> protocol registry key.
		/// </summary>
		private const string TelProtocolKeyName = @"tel";
		/// <summary>
		///   The relative path name of the <c>shell\open\command</c> registry key.
		/// </summary>
		private const string ShellOpenCommandKeyName = @"shell\open\command";
		/// <summary>
		///   The relative path name of the <c>DefaultIcon</c> registry key.
		/// </summary>
		private const string DefaultIconKeyName = @"DefaultIcon";

		private const string CallToProtocolUserKeyName = @"Software\Classes\callto";
		private const string TelProtocolUserKeyName = @"Software\Classes\tel";
		private const string TelProtocolUserChoiceKeyName = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\tel";
		private const string CalltoProtocolUserChoiceKeyName = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\callto";

		private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string ClickToDialRunValue = @"ClickToDial";

		private const string OutlookClickToDialProgId = @"TELTANOR.OutlookClickToDial";
		private const string Lync2013ProgId = @"Microsoft.Lync.15TelProtocol.1";
		private const string Skype2016ProgId = @"Microsoft.Lync.15TelProtocol.1";
		private const string SkypeProgId = @"skype.callto";

		/// <summary>
		///   See <see cref="Current" />.
		/// </summary>
		[NonSerialized]
		private static readonly object syncRoot = new object();
		/// <summary>
		///   See <see cref="Current" />.
		/// </summary>
		private static AppSettings current;
		/// <summary>
		///   See <see cref="CallToProtocolHandler" />.
		/// </summary>
		private TelephoneApp? callToProtocolHandler;
		/// <summary>
		///   See <see cref="TelProtocolHandler" />.
		/// </summary>
		private TelephoneApp? telProtocolHandler;
		/// <summary>
		///   See <see cref="AppVersion" />.
		/// </summary>
		private System.Version appVersion;
		/// <summary>
		///   See <see cref="ConfigurationFilePath" />.
		/// </summary>
		private static string configurationFilePath;
		/// <summary>
		///   See <see cref="ApplicationSettingsFolder" />.
		/// </summary>
		private static string applicationSettingsFolder;

		/// <summary>
		///   Controls whether or not to connect directly to the IP phone over the network.
		/// </summary>
		public bool ConnectDirectlyToIPPhone { get; set; } = true;

		// ----------
		/// <summary>
		///   Initializes a new instance of the <see cref="AppSettings" /> class.
		/// </summary>
		private AppSettings()
		{
		}

		// ----------
		/// <summary>
		///   Gets a reference to the one and only instance of the <see cref="AppSettings" />
		///   class.
		/// </summary>
		public static AppSettings Current
		{
			// Double-checked lazy load. The first caller loads the file under syncRoot; later
			// callers skip the lock once current is set.
			get
			{
				if (AppSettings.current == null)
				{
					lock (AppSettings.syncRoot)
					{
						if (AppSettings.current == null)
						{
							current = LoadSettings();
						}
					}
				}
				
				return AppSettings.current;
			}
		}

		// ----------
		/// <summary>
		///   Gets or sets the user name used to log into the Cisco IP phone to be controlled.
		///   This may be blank if not using a Cisco IP phone, or if control via the network
		///   interface is not enabled on the phone.
		/// </summary>
		/// ###
		///   <seealso cref="IPPhoneHostname" />
		///   <seealso cref="IPPhonePassword" />
		///   <seealso cref="IPPhoneDisplayState" />
		///   <seealso cref="UpdateIPPhoneDisplay" />
		///   <seealso cref="TranslucentMessageWindow" />
		public string IPPhoneUsername
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the password used to log into the Cisco IP phone to be controlled.
		///   This may be blank if not using a Cisco IP phone, or if control via the network
		///   interface is not enabled on the phone.
		/// </summary>
		/// ###
		///   <seealso cref="IPPhoneHostname" />
		///   <seealso cref="IPPhoneUsername" />
		///   <seealso cref="IPPhoneDisplayState" />
		///   <seealso cref="UpdateIPPhoneDisplay" />
		///   <seealso cref="TranslucentMessageWindow" />
		public string IPPhonePassword
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the MAC address of the Cisco IP phone to be controlled. This may
		///   be blank if not using a Cisco IP phone, or if control via the network interface
		///   is not enabled on the phone.
		/// </summary>
		/// ###
		///   <seealso cref="IPPhoneUsername" />
		///   <seealso cref="IPPhonePassword" />
		///   <seealso cref="IPPhoneDisplayState" />
		///   <seealso cref="UpdateIPPhoneDisplay" />
		///   <seealso cref="TranslucentMessageWindow" />
		public string IPPhoneMacAddress
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the hostname of the Cisco IP phone to be controlled. This may be
		///   blank if not using a Cisco IP phone, or if control via the network interface is
		///   not enabled on the phone.
		/// </summary>
		/// ###
		///   <seealso cref="IPPhoneUsername" />
		///   <seealso cref="IPPhonePassword" />
		///   <seealso cref="IPPhoneDisplayState" />
		///   <seealso cref="UpdateIPPhoneDisplay" />
		///   <seealso cref="TranslucentMessageWindow" />
		public string IPPhoneHostname
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the hostname of the CallManager Express router from which the remote
		///   display on the Cisco IP phones may be controlled. This is not the
		///   <see cref="IPPhoneHostname">IP phone hostname</see>, but
		///   is often the hostname shown on the one of the pages displayed by a Cisco IP phone.
		/// </summary>
		/// ###
		///   <seealso cref="CmeXmlUsername" />
		///   <seealso cref="CmeXmlPassword" />
		///   <seealso cref="DialReceived(string)" />
		public string CmeHostname
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the user name used to log into the CallManager Express router from
		///   which the remote display on the Cisco IP phones may be controlled. This is not
		///   the <see cref="IPPhoneUsername">IP phone user name</see>, but is frequently the
		///   user name shown on the one of the pages displayed by a Cisco IP phone.
		/// </summary>
		/// ###
		///   <seealso cref="CmeHostname" />
		///   <seealso cref="CmeXmlPassword" />
		///   <seealso cref="DialReceived(string)" />
		public string CmeXmlUsername
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the password used to log into the CallManager Express router from
		///   which the remote display on the Cisco IP phones may be controlled. This is not
		///   the <see cref="IPPhonePassword">IP phone password</see>, but
		///   is frequently the password shown on the one of the pages displayed by a Cisco
		///   IP phone.
		/// </summary>
		/// ###
		///   <seealso cref="CmeHostname" />
		///   <seealso cref="CmeXmlUsername" />
		///   <seealso cref="DialReceived(string)" />
		public string CmeXmlPassword
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the digits that should be added to the beginning of a number to direct
		///   the call to an outside line. This may be blank if calls to outside numbers do not
		///   require an additional prefix such as 9, or if the remote server manages the prefix.
		/// </summary>
		/// ###
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public string OutboundDialPrefix
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the digits that should be inserted between the outbound dial prefix and an
		///   international telephone number. This is not combined with any other settings, and
		///   should usually be blank.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public string InternationalDialPrefix
		{
			get;
			set;
		}
		
		// ----------
		/// <summary>
		///   Gets or sets the country code used by the organization's telephone system, and
		///   prepended to telephone numbers not beginning with a <c>+</c> or <see
		///   cref="InternationalDialPrefix" /> when
		///   <see cref="PrependHomeCountryCode" /> and <see
		///   cref="EnableE164Dialing" /> are <see
		///   langword="true" />. This is often <c>001</c> for the United States.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public string HomeCountryCode
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the trunk prefix used in the organization's home country
		///   when <see cref="EnableE164Dialing" /> is <see
		///   langword="true" />. Telephone numbers to be dialed
		///   without the <see cref="HomeCountryCode" /> or the <see
		///   cref="InternationalDialPrefix" /> will be prefixed with
		///   the trunk prefix, and not the <see cref="OutboundDialPrefix" />. This is
		///   often <c>1</c> for the United States.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public string TrunkPrefix
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the home area codes used by the organization when
		///   <see cref="EnableE164Dialing" /> is <see langword="true" />. Separate
		///   multiple home area codes with a semicolon (';'). If telephone numbers are
		///   dialed with an area code that matches one of the <see
		///   cref="HomeAreaCodes" />, then the <see cref="TrunkPrefix" /> is not added to
		///   allow calls between the two numbers in the same area code. Telephone numbers
		///   to be dialed without the <see cref="HomeCountryCode" />, the <see
		///   cref="InternationalDialPrefix" />, or one of the <see cref="HomeAreaCodes" />
		///   will be prefixed with the trunk prefix, and not the <see
		///   cref="OutboundDialPrefix" />.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="AddTrunkPrefix(string)" />
		public string HomeAreaCode
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the home area codes used by the organization when
		///   <see cref="EnableE164Dialing" /> is <see langword="true" />.
		/// </summary>
		/// ###
		///   <seealso cref="HomeAreaCode" />
		///   <seealso cref="AddTrunkPrefix(string)" />
		[XmlIgnore]
		public string[] HomeAreaCodes
		{
			// Reads through AppSettings.Current rather than this instance, so on any other
			// instance this reflects the shared settings. Empty or null gives an empty array;
			// "212;646" gives {"212","646"}.
			get
			{
				// ----------
				if (AppSettings.Current.HomeAreaCode != null && AppSettings.Current.HomeAreaCode.Length > 0)
				{
					return AppSettings.Current.HomeAreaCode.Split(';');
				}
				else
				{
					return new string[0];
				}
			}
			set
			{
				// ----------
				if (value != null && value.Length > 0)
				{
					// Stored as the joined string so only HomeAreaCode reaches the XML; e.g.
					// {"212","646"} becomes "212;646". An empty array or null clears it to null.
					AppSettings.Current.HomeAreaCode = string.Join(";", value);
				}
				else
				{
					AppSettings.Current.HomeAreaCode = null;
				}
			}
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating whether to convert telephone numbers to use the
		///   E.164 dialing format that prepends the <see cref="OutboundDialPrefix">outbound dial
		///   prefix</see> or <see cref="TrunkPrefix">trunk prefix</see> to the number. This is
		///   often useful company telephone systems with multiple offices in different area codes
		///   where the phone system can determine where the call should be routed. If not
		///   enabled, you may also need to enable <see cref="NationalSpecialNumberPrefix" />.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public bool EnableE164Dialing
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the digits that should be prepended to a phone number to prevent
		///   them from being interpreted as an E.164 number and have the <see
		///   cref="HomeCountryCode" /> or the <see cref="HomeAreaCode" /> prepended to it.
		///   This may be sufficient when not using <see cref="EnableE164Dialing">E.164
		///   dialing</see>, to allow dialing a special number without an <see
		///   cref="OutboundDialPrefix" /> and without having country or area codes added
		///   to the beginning of the number. This may not be necessary when using E.164
		///   dialing.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="PrependHomeCountryCode" />
		///   <seealso cref="PrependHomeAreaCode" />
		public string NationalSpecialNumberPrefix
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating whether to applied
		///   <see cref="HomeCountryCode" /> to region-specific telephone numbers when
		///   <see cref="EnableE164Dialing" /> is enabled.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeAreaCode" />
		public bool PrependHomeCountryCode
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating whether to apply the
		///   <see cref="HomeAreaCode" /> to locally-dialed numbers when <see
		///   cref="EnableE164Dialing" /> is enabled.
		/// </summary>
		/// ###
		///   <seealso cref="OutboundDialPrefix" />
		///   <seealso cref="InternationalDialPrefix" />
		///   <seealso cref="HomeCountryCode" />
		///   <seealso cref="TrunkPrefix" />
		///   <seealso cref="HomeAreaCodes" />
		///   <seealso cref="EnableE164Dialing" />
		///   <seealso cref="NationalSpecialNumberPrefix" />
		///   <seealso cref="PrependHomeCountryCode" />
		public bool PrependHomeAreaCode
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets the phone line to use on Skype for Business calls.
		/// </summary>
		/// ###
		///   <seealso cref="TelephoneApp.SkypeForBusiness2016" />
		///   <seealso cref="TelephoneApp.Lync2013" />
		public int? Line
		{
			get;
			set;
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating which telephone application is registered for
		///   the <c>callto</c> URL protocol.
		/// </summary>
		/// ###
		///   <seealso cref="TelProtocolHandler" />
		[XmlIgnore]
		public TelephoneApp CallToProtocolHandler
		{
			get
			{
				// ----------
				if (callToProtocolHandler == null)
				{
					// Tries the per-user class key together with the UserChoice ProgId first, then
					// the merged HKEY_CLASSES_ROOT view only if that gives Other. The result is
					// cached for the life of this instance, so later registry edits by other
					// programs are not seen until a new instance is loaded.
					this.callToProtocolHandler = GetTelephoneAppForProtocolKey(Registry.CurrentUser, AppSettings.CallToProtocolUserKeyName, CalltoProtocolUserChoiceKeyName);
					if (callToProtocolHandler == TelephoneApp.Other)
					{
						callToProtocolHandler = GetTelephoneAppForProtocolKey(Registry.ClassesRoot, AppSettings.CallToProtocolKeyName, null);
					}
				}

				return callToProtocolHandler.Value;
			}
			set
			{
				// Reading CallToProtocolHandler here fills the cache before comparing, so setting
				// the value that is already detected writes nothing to the registry.
				if (CallToProtocolHandler != value)
				{
					SetTelephoneAppForProtocolKey(Registry.CurrentUser, AppSettings.CallToProtocolUserKeyName, value);
					// Writes both the per-user key and HKEY_CLASSES_ROOT. Only SecurityException
					// is caught inside SetTelephoneAppForProtocolKey, so an
					// UnauthorizedAccessException from either write propagates out of this setter
					// and the cache below is left unchanged.
					SetTelephoneAppForProtocolKey(Registry.ClassesRoot, AppSettings.CallToProtocolKeyName, value);

					try
					{
						var callToChoiceKey = Registry.CurrentUser.OpenSubKey(CalltoProtocolUserChoiceKeyName, true);
						if (callToChoiceKey != null)
						{
							// Removing UserChoice drops the shell's stored per-user choice, so the
							// command key just written is what the next lookup reads. Passing
							// false means a missing UserChoice is not an error.
							callToChoiceKey.DeleteSubKey("UserChoice", false);
						}
					}
					catch (System.Security.SecurityException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}

					// The cache is set to the requested value even when
					// SetTelephoneAppForProtocolKey wrote nothing, for example when the chosen
					// app's path is unknown, so the getter can then differ from what the registry
					// holds.
					callToProtocolHandler = value;
				}
			}
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating which telephone application is registered for
		///   the <c>tel</c> URL protocol.
		/// </summary>
		/// ###
		///   <seealso cref="CallToProtocolHandler" />
		[XmlIgnore]
		public TelephoneApp TelProtocolHandler
		{
			get
			{
				// ----------
				if (telProtocolHandler == null)
				{
					// Same two-step lookup as CallToProtocolHandler, for the tel protocol:
					// per-user key and UserChoice first, HKEY_CLASSES_ROOT only on Other.
					telProtocolHandler = GetTelephoneAppForProtocolKey(Registry.CurrentUser, AppSettings.TelProtocolUserKeyName, AppSettings.TelProtocolUserChoiceKeyName);
					if (telProtocolHandler == TelephoneApp.Other)
					{
						telProtocolHandler = GetTelephoneAppForProtocolKey(Registry.ClassesRoot, AppSettings.TelProtocolKeyName, null);
					}
				}

				return telProtocolHandler.Value;
			}
			set
			{
				if (TelProtocolHandler != value)
				{
					SetTelephoneAppForProtocolKey(Registry.CurrentUser, AppSettings.TelProtocolUserKeyName, value);
					// As with callto, an UnauthorizedAccessException from either write is not
					// caught here and leaves telProtocolHandler unchanged.
					SetTelephoneAppForProtocolKey(Registry.ClassesRoot, AppSettings.TelProtocolKeyName, value);

					try
					{
						var telChoiceKey = Registry.CurrentUser.OpenSubKey(TelProtocolUserChoiceKeyName, true);
						if (telChoiceKey != null)
						{
							telChoiceKey.DeleteSubKey("UserChoice", false);
						}
					}
					catch (System.Security.SecurityException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}

					// Cached even if nothing was written because the app's path is unknown.
					telProtocolHandler = value;
				}
			}
		}

		// ----------
		internal static System.Version AssemblyVersion
		{
			get
			{
				// ----------
				return Assembly.GetExecutingAssembly().GetName().Version;
				// ----------
			}
		}

		// ----------
		/// <summary>
		///   Gets the version number of the configuration that was last saved.
		/// </summary>
		[XmlIgnore]
		public System.Version AppVersion
		{
			get
			{
				// ----------
				if (appVersion == null)
				{
					lock (AppSettings.syncRoot)
					{
						if (appVersion == null)
						{
							// Until a file or the serializer sets a value, the version defaults to
							// the running assembly's.
							AppVersion = AssemblyVersion;
						}
					}
				}

				return appVersion;
			}
			set
			{
				appVersion = value;
			}
		}

		// ----------
		/// <summary>
		///   Gets the version number of the configuration that was last saved for XML
		///   serialization purposes.
		/// </summary>
		[XmlAttribute("version")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string AppVersionSerializable
		{
			get
			{
				// ----------
				// ----------
				if (AppVersion == null)
				{
					return string.Empty;
				}
				else
				{
					return AppVersion.ToString();
				}
			}
			set
			{
				// ----------
				// ----------
				if (!string.IsNullOrEmpty(value))
				{
					// new Version throws on a malformed string such as "abc", which makes
					// deserialisation fail.
					AppVersion = new System.Version(value);
				}
			}
		}

		// ----------
		private static string ConfigurationFilePath
		{
			get
			{
				if (configurationFilePath == null)
				{
					lock (AppSettings.syncRoot)
					{
						if (configurationFilePath == null)
						{
							configurationFilePath = Path.Combine(ApplicationSettingsFolder, "Configuration.xml");
						}
					}
				}

				return configurationFilePath;
			}
		}

		// ----------
		private static string ApplicationSettingsFolder
		{
			get
			{
				if (AppSettings.applicationSettingsFolder == null)
				{
					lock (AppSettings.syncRoot)
					{
						if (AppSettings.applicationSettingsFolder == null)
						{
							string companyFolderName = Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData), "Contoso Telephony");
							AppSettings.applicationSettingsFolder = Path.Combine(companyFolderName, "Outlook Click to Dial");
						}
					}
				}

				return applicationSettingsFolder;
			}
		}

		// ----------
		/// <summary>
		///   Gets or sets a value indicating whether the configured application should be
		///   automatically launched when the user logs in to Windows. This is done by setting
		///   a registry key in the current user's hive; no administrative access is required.
		/// </summary>
		/// ###
		///   <seealso cref="TelephoneApp.ClickToDialTray" />
		[XmlIgnore]
		public bool AutomaticallyLaunch
		{
			get
			{
				// ----------
				try
				{
					RegistryKey runKey = Registry.CurrentUser.OpenSubKey(AppSettings.RunKeyPath, false);
					if (runKey != null)
					{
						string runValue = (string)runKey.GetValue(AppSettings.ClickToDialRunValue);
						// Only the presence of the value counts; its command line is not compared
						// with this install.
						return runValue != null;
					}
				}
				catch (System.Security.SecurityException)
				{
				}

				// ----------
				return false;
			}
			set
			{
				try
				{
					RegistryKey runKey = Registry.CurrentUser.OpenSubKey(AppSettings.RunKeyPath, true);
					if (runKey != null)
					{
						if (value == true)
						{
							string appPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClickToDialTray.exe");
							// The quoted path allows spaces in the install folder; /background is
							// passed to the tray program at login.
							string runValue = string.Format(@"""{0}"" /background", appPath);
							runKey.SetValue(AppSettings.ClickToDialRunValue, runValue);
						}
						else
						{
							// Passing false means turning off an entry that does not exist is not
							// an error.
							runKey.DeleteValue(AppSettings.ClickToDialRunValue, false);
						}
					}
				}
				catch (System.Security.SecurityException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		// ----------
		private static AppSettings LoadSettings()
		{
			AppSettings result = null;

			try
			{
				// ----------
				string configFilePath = ConfigurationFilePath;
				bool createdNew;
				// A named system mutex serialises reading and writing of the configuration file
				// across processes that use the same name. WaitOne(-1) waits with no timeout.
				Mutex configMutex = new Mutex(false, MutexGuid, out createdNew);

				try
				{
					configMutex.WaitOne(-1, false);

					// ----------
					EnsureFolderExists();

					// ----------
					if (File.Exists(configFilePath))
					{
						using (FileStream configStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
						{
							using (XmlTextReader configReader = new XmlTextReader(configStream))
							{
								// With no XmlResolver, external DTDs and entities in the file are
								// not fetched.
								configReader.XmlResolver = null;
								XmlSerializer deserializer = new XmlSerializer(typeof(AppSettings));
								// Any deserialisation failure other than an XmlException or one of
								// the filtered exceptions propagates out of Current; the filtered
								// ones, among them the InvalidOperationException of a malformed
								// file, yield the loaded or the default settings instead.
								result = (AppSettings)deserializer.Deserialize(configReader);
							}
						}
					}

					// Released before its handle is closed, so that another thread or process waiting
					// in WaitOne gets the mutex instead of blocking until this thread ends. An
					// AbandonedMutexException from WaitOne is caught below and the settings fall
					// back to those already loaded, or to the defaults.
					configMutex.ReleaseMutex();
					configMutex.Close();
				}
				catch
				{
					// A file that fails to read, or an abandoned mutex, releases it too.
					configMutex.ReleaseMutex();
					throw;
				}
				finally
				{
					if (configMutex != null)
					{
						configMutex.Dispose();
					}
				}
			}
			catch (System.Xml.XmlException)
			{
			}
			catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException || ex is InvalidOperationException)
			{
			}

			// ----------
			// A file that could not be read keeps the settings already loaded, so a later save
			// does not write the defaults over it; only a first load falls back to the defaults.
			if (result == null)
			{
				result = current ?? new AppSettings();
			}

			// ----------
			return result;
		}

		// ----------
		private static void EnsureFolderExists()
		{
			lock (AppSettings.syncRoot)
			{
				// Done under syncRoot so two threads in this process do not race to create the
				// folder; CreateDirectory also creates the parent folder.
				if (!Directory.Exists(ApplicationSettingsFolder))
				{
					Directory.CreateDirectory(ApplicationSettingsFolder);
				}
			}
		}

		// ----------
		public static void RefreshSettings()
		{
			lock (AppSettings.syncRoot)
			{
				// Replaces the shared instance, so references taken earlier from Current keep the
				// old values, and so do their cached protocol handlers.
				current = LoadSettings();
			}
		}

		// ----------
		public void SaveChanges()
		{
			lock (AppSettings.syncRoot)
			{
				try
				{
					string configFilePath = ConfigurationFilePath;
					bool createdNew;
					Mutex configMutex = new Mutex(false, MutexGuid, out createdNew);

					try
					{
						configMutex.WaitOne(-1, false);

						// ----------
						if (current == null)
						{
							// Makes this instance the shared one only when nothing has been loaded
							// yet; an instance saved while another is current does not replace it.
							current = this;
						}

						// ----------
						appVersion = null;

						// FileMode.Create truncates the existing file before writing, so a failure
						// during serialisation can leave it partial or empty. WriteThrough asks
						// the OS to write past its cache.
						using (FileStream configStream = new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
						{
							using (XmlTextWriter configWriter = new XmlTextWriter(configStream, System.Text.Encoding.Unicode))
							{
								configWriter.IndentChar = '\t';
								configWriter.Formatting = System.Xml.Formatting.Indented;

								XmlSerializerNamespaces configNamespaces = new XmlSerializerNamespaces();
								// An empty prefix and namespace stop the serializer from adding
								// the xsi and xsd namespace declarations to the root element.
								configNamespaces.Add(string.Empty, string.Empty);

								XmlSerializer serializer = new XmlSerializer(this.GetType());
								serializer.Serialize(configWriter, this, configNamespaces);
								configWriter.Flush();
								// Any exception other than XmlException and the filtered ones
								// propagates to the caller; the filtered ones are dropped, so a
								// failed save is silent.
								configWriter.Close();
							}
						}

						configMutex.ReleaseMutex();
						configMutex.Close();
					}
					catch
					{
						// A failed save releases the mutex too.
						configMutex.ReleaseMutex();
						throw;
					}
					finally
					{
						if (configMutex != null)
						{
							configMutex.Dispose();
						}
					}
				}
				catch (System.Xml.XmlException)
				{
				}
				catch (Exception ex) when (ex is AbandonedMutexException || ex is IOException || ex is UnauthorizedAccessException || ex is WaitHandleCannotBeOpenedException)
				{
				}
			}
		}

		// ----------
		private static TelephoneApp GetTelephoneAppForProtocolKey(RegistryKey root, string protocolKeyName, string userChoiceKeyName)
		{
			try
			{
				// ----------
				if (userChoiceKeyName != null)
				{
					var userChoiceKey = Registry.CurrentUser.OpenSubKey(userChoiceKeyName, false);
					if (userChoiceKey != null)
					{
						var protocolKey = userChoiceKey.OpenSubKey("UserChoice", false);
						if (protocolKey != null)
						{
							var progId = (string)protocolKey.GetValue("ProgId");
							// A UserChoice ProgId wins over the shell\open\command path below, but
							// each app other than this tool is reported only when its install path
							// is known; an unknown or uninstalled ProgId falls through to the
							// command check. Skype2016ProgId and Lync2013ProgId hold the same
							// string, so a match on it always yields SkypeForBusiness2016 when
							// that path is set, and Lync2013 only when it is not.
							if (progId == OutlookClickToDialProgId)
							{
								return TelephoneApp.ClickToDialTray;
							}
							else if (progId == Skype2016ProgId && TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path != null)
							{
								return TelephoneApp.SkypeForBusiness2016;
							}
							else if (progId == Lync2013ProgId && TelephoneAppInstallationChecker.Current.Lync2013Path != null)
							{
								return TelephoneApp.Lync2013;
							}
							else if (progId == SkypeProgId && TelephoneAppInstallationChecker.Current.SkypePath != null)
							{
								return TelephoneApp.Skype;
							}
						}
					}
				}

				// ----------
				var protocolsKey = root.OpenSubKey(protocolKeyName, false);
				if (protocolsKey != null)
				{
					var commandKey = protocolsKey.OpenSubKey(ShellOpenCommandKeyName, false);
					if (commandKey != null)
					{
						var command = (string)commandKey.GetValue(null);
						if (command != null)
						{
							// The command is lowercased before matching, so these checks only
							// succeed when the checker's path strings are already lowercase. The
							// order decides ties: a command naming several known paths is reported
							// as the first match.
							if (TelephoneAppInstallationChecker.Current.OutlookClickToDialPath != null && command.ToLower().Contains(TelephoneAppInstallationChecker.Current.OutlookClickToDialPath))
							{
								return TelephoneApp.ClickToDialTray;
							}
							else if (TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path != null && command.ToLower().Contains(TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path))
							{
								return TelephoneApp.SkypeForBusiness2016;
							}
							else if (TelephoneAppInstallationChecker.Current.Lync2013Path != null && command.ToLower().Contains(TelephoneAppInstallationChecker.Current.Lync2013Path))
							{
								return TelephoneApp.Lync2013;
							}
							else if (TelephoneAppInstallationChecker.Current.Lync2010Path != null && command.ToLower().Contains(TelephoneAppInstallationChecker.Current.Lync2010Path))
							{
								return TelephoneApp.Lync2010;
							}
							else if (TelephoneAppInstallationChecker.Current.SkypePath != null && command.ToLower().Contains(TelephoneAppInstallationChecker.Current.SkypePath))
							{
								return TelephoneApp.Skype;
							}
						}
					}
				}
			}
			catch (System.Security.SecurityException)
			{
			}

			// ----------
			return TelephoneApp.Other;
		}

		private static void SetTelephoneAppForProtocolKey(RegistryKey root, string protocolKeyName, TelephoneApp value)
		{
			try
			{
				// ----------
				var protocolsKey = root.OpenSubKey(protocolKeyName, true);
				if (protocolsKey == null)
				{
					protocolsKey = root.CreateSubKey(protocolKeyName);
				}

				if (protocolsKey != null)
				{
					var commandKey = protocolsKey.OpenSubKey(ShellOpenCommandKeyName, true);
					if (commandKey == null)
					{
						commandKey = protocolsKey.CreateSubKey(ShellOpenCommandKeyName);
					}

					var iconKey = protocolsKey.OpenSubKey(DefaultIconKeyName, true);
					if (iconKey == null)
					{
						iconKey = protocolsKey.CreateSubKey(DefaultIconKeyName);
					}

					// Either key can still be null if CreateSubKey fails, in which case nothing is
					// written.
					if (commandKey != null && iconKey != null)
					{
						string command = null;
						string icon = null;

						// Any value without a case, including Other, leaves command and icon null,
						// so the existing registration is left untouched rather than cleared.
						switch (value)
						{
							case TelephoneApp.ClickToDialTray:
								if (TelephoneAppInstallationChecker.Current.OutlookClickToDialPath != null)
								{
									// The executable path is quoted and "%1" passes the clicked
									// link as a single argument, e.g. "C:\App\x.exe"
									// "tel:5551234". The icon string uses the first icon resource
									// of the same executable.
									command = string.Format(@"""{0}"" ""%1""", TelephoneAppInstallationChecker.Current.OutlookClickToDialPath);
									icon = string.Format(@"{0},0", TelephoneAppInstallationChecker.Current.OutlookClickToDialPath);
								}
								break;

							case TelephoneApp.SkypeForBusiness2016:
								if (TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path != null)
								{
									command = string.Format(@"""{0}"" ""%1""", TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path);
									icon = string.Format(@"{0},0", TelephoneAppInstallationChecker.Current.SkypeForBusiness2016Path);
								}
								break;

							case TelephoneApp.Lync2013:
								if (TelephoneAppInstallationChecker.Current.Lync2013Path != null)
								{
									command = string.Format(@"""{0}"" ""%1""", TelephoneAppInstallationChecker.Current.Lync2013Path);
									icon = string.Format(@"{0},0", TelephoneAppInstallationChecker.Current.Lync2013Path);
								}
								break;

							case TelephoneApp.Lync2010:
								if (TelephoneAppInstallationChecker.Current.Lync2010Path != null)
								{
									command = string.Format(@"""{0}"" ""%1""", TelephoneAppInstallationChecker.Current.Lync2010Path);
									icon = string.Format(@"{0},0", TelephoneAppInstallationChecker.Current.Lync2010Path);
								}
								break;

							case TelephoneApp.Skype:
								if (TelephoneAppInstallationChecker.Current.SkypePath != null)
								{
									command = string.Format(@"""{0}"" ""%1""", TelephoneAppInstallationChecker.Current.SkypePath);
									icon = string.Format(@"{0},0", TelephoneAppInstallationChecker.Current.SkypePath);
								}
								break;
						}

						// ----------
						if (command != null && icon != null)
						{
							// Command and icon are written together or not at all, so a key never
							// gets a command without its matching icon.
							commandKey.SetValue(null, command);
							iconKey.SetValue(null, icon);
						}
					}
				}
			}
			catch (System.Security.SecurityException)
			{
			}
		}
	}
}
