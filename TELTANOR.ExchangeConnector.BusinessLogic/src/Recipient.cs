/*
 * Holds a recipient as XML-serialized attributes, and resolves a missing email address from Active
 * Directory when it is first read. The lookup uses the SID if one is set, otherwise an
 * ambiguous-name search on `Name`. Any failure leaves the address null.
 */
using System.Security.Principal;
using System.Xml.Serialization;
using TELTANOR.Components.Exchange.Ldap;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	public class Recipient
	{
		private string emailAddress;

		public Recipient()
		{
		}

		public Recipient(string name, string emailAddress, string samAccountName, bool isPublicFolder)
		{
			Name = name;
			// This sets the field directly, so passing null here leads to a directory lookup on
			// the first read.
			this.emailAddress = emailAddress;
			SamAccountName = samAccountName;
			IsPublicFolder = isPublicFolder;
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("samAccountName")]
		public string SamAccountName { get; set; }

		[XmlAttribute("sid")]
		public string UserSid { get; set; }

		[XmlAttribute("emailAddress")]
		public string EmailAddress
		{
			get
			{
				// A null result is not cached, so every read retries the lookup until it finds an
				// address or one is set.
				if (emailAddress == null)
				{
					try
					{
						var ds = new ActiveDirectory();
						ExchangeRecipient user;
						if (UserSid != null)
						{
							var sid = new SecurityIdentifier(UserSid);
							user = ds.BindObject<ExchangeRecipient>(sid);
						}
						else if (Name != null)
						{
							var filter = DirectoryFilter.Equal(KnownDirectoryAttribute.AmbiguousName, Name, true);
							user = ds.FindObject<ExchangeRecipient>(filter);
						}
						else
						{
							user = null;
						}

						emailAddress = user?.EmailAddress;
					}
					catch (System.Exception)
					{
					}
				}

				return emailAddress;
			}
			set => emailAddress = value;
		}

		[XmlAttribute("isPublicFolder")]
		public bool IsPublicFolder { get; set; }
	}
}
