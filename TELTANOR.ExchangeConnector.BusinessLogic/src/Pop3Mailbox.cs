using System.Xml.Serialization;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// A POP3 mailbox whose messages are relayed to Exchange. Stored as download/mailboxes/mailbox
	/// in the configuration file, with the password encrypted.
	/// </summary>
	public class Pop3Mailbox
	{
		/// <summary>
		/// The POP3 user name.
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("serverName")]
		public string ServerName { get; set; }

		[XmlAttribute("serverPort")]
		public int ServerPort { get; set; } = 110;

		/// <summary>
		/// The password in clear text; only its encrypted form is written to the file.
		/// </summary>
		[XmlIgnore]
		public string Password { get; set; }

		[XmlAttribute("password")]
		public string EncryptedPassword
		{
			get => string.IsNullOrEmpty(Password) ? null : EncryptionHelpers.Encrypt(Password);
			set => Password = string.IsNullOrEmpty(value) ? null : EncryptionHelpers.Decrypt(value);
		}

		[XmlAttribute("sslMode")]
		public SslMode SslMode { get; set; }

		[XmlAttribute("ignoreSslTrust")]
		public bool IgnoreSslTrust { get; set; }

		/// <summary>
		/// The POP3 communications timeout in seconds.
		/// </summary>
		[XmlAttribute("timeout")]
		public int Timeout { get; set; } = 30;

		[XmlAttribute("disableAPop")]
		public bool DisableAPop { get; set; }

		[XmlAttribute("enabled")]
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// The position of the mailbox in the download order; 0 means not yet assigned.
		/// </summary>
		[XmlAttribute("priority")]
		public int Priority { get; set; }

		[XmlAttribute("leaveMessagesOnServer")]
		public bool LeaveMessagesOnServer { get; set; }

		/// <summary>
		/// Days a relayed message stays on the server when messages are left there; 0 keeps it.
		/// </summary>
		[XmlAttribute("daysToLeaveOnServer")]
		public int DaysToLeaveOnServer { get; set; }

		[XmlAttribute("autoDetectRecipients")]
		public bool AutoDetectRecipients { get; set; }

		[XmlAttribute("searchReceivedField")]
		public bool SearchReceivedField { get; set; } = true;

		[XmlAttribute("searchCustomHeaders")]
		public bool SearchCustomHeaders { get; set; } = true;

		[XmlAttribute("useFallbackRecipients")]
		public bool UseFallbackRecipients { get; set; }

		[XmlAttribute("appendDeliveryFailureHeader")]
		public bool AppendDeliveryFailureHeader { get; set; }

		[XmlAttribute("appendDeliveryFailureSubject")]
		public bool AppendDeliveryFailureSubject { get; set; }

		private RecipientCollection recipients = new RecipientCollection();
		private RecipientCollection fallbackRecipients = new RecipientCollection();

		[XmlArray("recipients"), XmlArrayItem("recipient")]
		public RecipientCollection Recipients => recipients;

		[XmlArray("fallbackRecipients"), XmlArrayItem("recipient")]
		public RecipientCollection FallbackRecipients => fallbackRecipients;

		/// <summary>
		/// The key that keeps one mailbox from being queued twice: the histories also tell
		/// mailboxes apart by name and server.
		/// </summary>
		[XmlIgnore]
		public string UniqueId => Name + "@" + ServerName;

		/// <summary>
		/// Copies the settings; the copy has its own recipient lists holding the same recipients.
		/// </summary>
		public Pop3Mailbox Clone()
		{
			var copy = (Pop3Mailbox)MemberwiseClone();
			copy.recipients = new RecipientCollection();
			copy.recipients.AddRange(recipients);
			copy.fallbackRecipients = new RecipientCollection();
			copy.fallbackRecipients.AddRange(fallbackRecipients);
			return copy;
		}
	}
}
