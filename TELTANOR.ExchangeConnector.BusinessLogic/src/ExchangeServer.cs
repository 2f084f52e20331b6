/*
 * Looks up Exchange recipients in Active Directory through LDAP filters that share one shape: not
 * a system mailbox, has a mail nickname (and usually proxy addresses), and is a user, contact,
 * group, public folder or dynamic distribution list. GetRecipients caches its last result in a
 * static collection, guarded by a lock and reused while the filter text is unchanged.
 * GetRecipientsByEmailAddress, ValidateRecipient and GetDefaultEmailAddress run a fresh search on
 * every call. Every caller-supplied value passes through LdapEscape before it enters a filter.
 * ExchangeRecipient.EmailAddress calls GetDefaultEmailAddress to fill in a missing address.
 */
using System;
using System.Configuration;
using System.DirectoryServices;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;


namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	public static class ExchangeServer
	{
		/// <summary>
		/// Cache for GetRecipients, which also serves as its lock object; matchedFilter holds the
		/// filter text that filled it.
		/// </summary>
		private static ExchangeRecipientCollection recipients = new ExchangeRecipientCollection();
		private static string matchedFilter;
		private static bool deliverToAnyRecipientIfNoDefault;

		static ExchangeServer()
		{
			// Convert.ToBoolean(null) returns false, so a missing setting means false. Text other
			// than "true" or "false" throws, which fails the type initializer on the class's first
			// use.
			deliverToAnyRecipientIfNoDefault = Convert.ToBoolean(ConfigurationManager.AppSettings["deliverToAnyRecipientIfNoDefault"]);
		}

		/// <summary>
		/// Gets the list of recipients which match a specified e-mail address. At the moment, it will return up to 100 recipients.
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <returns></returns>
		public static ExchangeRecipientCollection GetRecipientsByEmailAddress(string emailAddress)
		{
			ExchangeRecipientCollection collection = new ExchangeRecipientCollection();

			try
			{
				DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + Configuration.DnsDomainName);
				DirectorySearcher searcher = new DirectorySearcher(directoryEntry);

				// set limit to 101 so that we can detect if the page size has exceeded
				searcher.SizeLimit = 101;

				string safeEmailAddress = LdapEscape(emailAddress);
				// The two user clauses together admit every user object, with or without a
				// mailbox; the address must equal a proxy address with the uppercase SMTP prefix.
				string ldapQuery = "(& (!cn=SystemMailbox{*})" +
						   "(proxyAddresses=SMTP:" + safeEmailAddress + ")" +
						   "(mailnickname=*) " +
						   "(|" +
						   "(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))" +
							 "(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))" +
							 "(&(objectCategory=person)(objectClass=contact))" +
							 "(objectCategory=group)" +
							 "(objectCategory=publicFolder)" +
							 "(objectCategory=msExchDynamicDistributionList)" +
						   " )" +
						 ")";

				searcher.Filter = ldapQuery;
				SearchResultCollection searchResults = searcher.FindAll();

				int count;
				// The search limit of 101 lets one extra hit reveal that more than 100 exist. Only
				// the first 100 are kept, and PageSizeReached records the truncation.
				if (searchResults.Count > 100)
				{
					collection.PageSizeReached = true;
					count = 100;
				}
				else
				{
					collection.PageSizeReached = false;
					count = searchResults.Count;
				}

				for (int j = 0; j < count; j++)
				{
					SearchResult searchResult = searchResults[j];
					DirectoryEntry entry = searchResult.GetDirectoryEntry();
					ExchangeRecipient recipient = new ExchangeRecipient();
					// cn is read without a null check, so every matched object is expected to have
					// one.
					recipient.Name = entry.Properties["cn"].Value.ToString();

					PropertyValueCollection proxyAddresses = entry.Properties["proxyAddresses"];
					// A single-valued attribute arrives as a string, and its first five characters
					// are dropped whatever they are. A multi-valued one arrives as object[], and
					// the first entry starting with uppercase "SMTP:" is used, e.g. "SMTP:x@y"
					// becomes "x@y". With no such entry, EmailAddress stays null, and its getter
					// later falls back to GetDefaultEmailAddress.
					if (proxyAddresses.Value != null && proxyAddresses.Value is string)
					{
						string address = (string)proxyAddresses.Value;
						recipient.EmailAddress = address.Substring(5, address.Length - 5);
					}
					else
					{
						object[] addresses = proxyAddresses.Value as object[];
						if (addresses != null)
						{
							foreach (string address in addresses)
							{
								if (address.StartsWith("SMTP:"))
								{
									recipient.EmailAddress = address.Substring(5, address.Length - 5);
									break;
								}
							}
						}
					}

					entry.Dispose();
					collection.Add(recipient);
				}

				searchResults.Dispose();
			}
			catch (ArgumentException)
			{
				// this can occur if an invalid LDAP filter has been supplied in the config
				// ignore it, and return whatever recipients we have
			}
			catch (COMException)
			{
			}

			// After an ArgumentException or COMException, whatever recipients were added before
			// the failure are returned, possibly none.
			return collection;
		}

		/// <summary>
		/// Exact cn match under the same category filter; it returns true if any object matches.
		/// Directory exceptions are not caught here and reach the caller.
		/// </summary>
		public static bool ValidateRecipient(string userName)
		{
			DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + Configuration.DnsDomainName);
			DirectorySearcher searcher = new DirectorySearcher(directoryEntry);

			string name = LdapEscape(userName);
			string ldapQuery = "(& (!cn=SystemMailbox{*})" +
					   "(cn=" + name + ")" +
					   "(mailnickname=*)" +
					   "(proxyAddresses=*)" +
					   "(|" +
					   "(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))" +
						 "(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))" +
						 "(&(objectCategory=person)(objectClass=contact))" +
						 "(objectCategory=group)" +
						 "(objectCategory=publicFolder)" +
						 "(objectCategory=msExchDynamicDistributionList)" +
					   " )" +
					 ")";

			searcher.Filter = ldapQuery;
			SearchResult searchResult = searcher.FindOne();

			return (searchResult != null);
		}

		/// <summary>
		/// Gets the list of recipients from the active directory.
		/// </summary>
		/// <param name="refresh">Specifies whether to force refreshing of the list</param>
		/// <param name="showPublicFolders">Specifies wether to show only the recipients or also include public folders.</param>
		/// <param name="userNameFilter">The user name to search for.</param>
		/// <returns>A list of recipients.</returns>
		public static ExchangeRecipientCollection GetRecipients(bool refresh, bool showPublicFolders, string userNameFilter)
		{
			// The filter is built in pieces. An escaped name prefix gets an unescaped trailing
			// wildcard: "Jo" adds "(cn=Jo*)", while "a*b" adds "(cn=a\2ab*)", so the caller's
			// asterisk is matched literally.
			string ldapQuery = "(& (!cn=SystemMailbox{*})(mailnickname=*)(proxyAddresses=*)";

			if (!string.IsNullOrEmpty(userNameFilter))
			{
				string safeUserNameFilter = LdapEscape(userNameFilter);
				ldapQuery += "(cn=" + safeUserNameFilter + "*)";
			}

			ldapQuery += "(|" +
						   "(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))" +
						   "(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))" +
						   "(&(objectCategory=person)(objectClass=contact))" +
						   "(objectCategory=group)";
			// Public folders are included only on request, so toggling this flag changes the
			// filter text and invalidates the cache.
			if (showPublicFolders)
			{
				ldapQuery += "(objectCategory=publicFolder)";
			}
			ldapQuery += "(objectCategory=msExchDynamicDistributionList)" +
						 " )" +
					 ")";

			// Locking the cache itself serializes the check, refill and copy across threads.
			lock (recipients)
			{
				// The cache is kept only when refresh is false and the filter matches the one that
				// filled it. An empty result is never treated as cached, so Count 0 triggers a new
				// search on every call.
				if (refresh || ldapQuery != matchedFilter)
				{
					recipients.Clear();
				}
				if (recipients.Count == 0)
				{
					try
					{
						DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + Configuration.DnsDomainName);
						DirectorySearcher searcher = new DirectorySearcher(directoryEntry);

						// set limit to 101 so that we can detect if the page size has exceeded
						searcher.SizeLimit = 101;
						searcher.Filter = ldapQuery;
						// Recorded before FindAll, so a search that throws COMException leaves
						// this filter recorded but the cache empty; the zero count then forces a
						// retry on the next call.
						matchedFilter = ldapQuery;

						SearchResultCollection searchResults = searcher.FindAll();
						int count;

						if (searchResults.Count > 100)
						{
							recipients.PageSizeReached = true;
							count = 100;
						}
						else
						{
							recipients.PageSizeReached = false;
							count = searchResults.Count;
						}
						for (int j = 0; j < count; j++)
						{
							SearchResult searchResult = searchResults[j];
							DirectoryEntry entry = searchResult.GetDirectoryEntry();
							ExchangeRecipient recipient = new ExchangeRecipient();
							recipient.Name = entry.Properties["cn"].Value.ToString();
							// Marks a public folder when the objectCategory DN contains the
							// public-folder category name.
							if (entry.Properties["objectCategory"] != null)
							{
								string isPublicFolder = (string)entry.Properties["objectCategory"].Value;
								recipient.IsPublicFolder = isPublicFolder != null && isPublicFolder.Contains("CN=ms-Exch-Public-Folder");
							}

							PropertyValueCollection proxyAddresses = entry.Properties["proxyAddresses"];
							if (proxyAddresses.Value != null && proxyAddresses.Value is string)
							{
								string address = (string)proxyAddresses.Value;
								recipient.EmailAddress = address.Substring(5, address.Length - 5);
							}
							else
							{
								object[] addresses = proxyAddresses.Value as object[];
								if (addresses != null)
								{
									foreach (string address in addresses)
									{
										if (address.StartsWith("SMTP:"))
										{
											recipient.EmailAddress = address.Substring(5, address.Length - 5);
											break;
										}
									}
								}
							}

							entry.Dispose();
							recipients.Add(recipient);
						}
						searchResults.Dispose();
					}
					catch (COMException)
					{
					}
				}

				// A copy of the cached collection is returned, so later calls may clear and refill
				// the cache without affecting it.
				ExchangeRecipientCollection copy = new ExchangeRecipientCollection();
				// Only the collection is new; the ExchangeRecipient objects are shared with the
				// cache.
				foreach (ExchangeRecipient cached in recipients)
				{
					copy.Add(cached);
				}
				copy.PageSizeReached = recipients.PageSizeReached;
				return copy;
			}
		}

		/// <summary>
		/// Gets the default email address from the Active Directory.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns>The user's default email address.</returns>
		public static string GetDefaultEmailAddress(string userName)
		{
			try
			{
				// Unlike the other lookups, the LDAP path comes from the local host's name rather
				// than Configuration.DnsDomainName.
				string hostName = Dns.GetHostEntry("localhost").HostName;
				// Takes everything after the first dot, e.g. "host1.corp.local" gives
				// "corp.local". With no dot, IndexOf returns -1, so the whole name is used.
				string domainName = hostName.Substring(hostName.IndexOf(".") + 1, hostName.Length - (hostName.IndexOf(".") + 1));

				DirectoryEntry entry = null;
				DirectorySearcher searcher = null;
				SearchResultCollection results = null;
				DirectoryEntry usr = null;

				try
				{
					entry = new DirectoryEntry("LDAP://" + domainName);

					string ldapQuery = "(& (!cn=SystemMailbox{*})" +
						   "(mailnickname=*)" +
						   "(proxyAddresses=*)";
					string cn = LdapEscape(userName);
					ldapQuery += "(cn=" + cn + ")";
					ldapQuery += "(|" +
								   "(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))" +
								   "(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))" +
								   "(&(objectCategory=person)(objectClass=contact))" +
								   "(objectCategory=group)" +
								   "(objectCategory=publicFolder)" +
								   "(objectCategory=msExchDynamicDistributionList)" +
								 " )" +
							 ")";

					searcher = new DirectorySearcher(entry);
					searcher.Filter = ldapQuery;
					// Only one match is needed. Every call also pauses half a second before the
					// search runs.
					searcher.SizeLimit = 1;
					searcher.PropertiesToLoad.Add("mail");
					searcher.PropertiesToLoad.Add("proxyAddresses");
					System.Threading.Thread.Sleep(500);
					results = searcher.FindAll();

					// No match is reported by throwing SmtpException, never by returning null.
					if (results == null || results.Count == 0 || results[0] == null)
					{
						string error = string.Format("The recipient {0} does not exist.", userName);
						throw new SmtpException(error);
					}

					SearchResult result = results[0];
					usr = result.GetDirectoryEntry();
					// The mail attribute wins when present. Otherwise the fallback order is: a
					// single proxy string with five characters dropped, then the first uppercase
					// "SMTP:" entry, then the first lowercase "smtp:" entry, then, only if the
					// setting is on, the first non-null entry of any type. Failing all of these,
					// SmtpException is thrown. For {"X400:a", "smtp:b@c"} the result is "b@c".
					if (usr.Properties["mail"] == null || usr.Properties["mail"].Value == null)
					{
						PropertyValueCollection proxyAddresses = usr.Properties["proxyAddresses"];
						if (proxyAddresses == null || proxyAddresses.Value == null || (!(proxyAddresses.Value is string) && !(proxyAddresses.Value is object[])))
						{
							string error = string.Format("The recipient {0} does not have any email addresses defined. You must define at least one email address in the Active Directory properties for the user, and set one of the addresses as the default.", userName);
							throw new SmtpException(error);
						}
						else
						{
							object[] addresses = proxyAddresses.Value as object[];
							if (addresses == null)
							{
								string proxyAddress = (string)proxyAddresses.Value;
								string defaultAddress = proxyAddress.Substring(5, proxyAddress.Length - 5);
								return defaultAddress;
							}
							else
							{
								foreach (string address in addresses)
								{
									if (address != null && address.StartsWith("SMTP:"))
									{
										string defaultAddress = address.Substring(5, address.Length - 5);
										return defaultAddress;
									}
								}
								foreach (string address in addresses)
								{
									if (address != null && address.StartsWith("smtp:"))
									{
										string defaultAddress = address.Substring(5, address.Length - 5);
										return defaultAddress;
									}
								}

								// not the default behaviour, because it breaks failure delivery
								if (deliverToAnyRecipientIfNoDefault)
								{
									foreach (string address in addresses)
									{
										if (address != null)
										{
											// Five characters are dropped whatever the prefix is,
											// e.g. "X400:c=q" gives "c=q".
											string defaultAddress = address.Substring(5, address.Length - 5);
											return defaultAddress;
										}
									}
								}

								string error = string.Format("The recipient {0} does not have a default email address. You must define at least one email address in the Active Directory properties for the user, and set one of the addresses as the default.", userName);
								throw new SmtpException(error);
							}
						}
					}

					string defaultEmailAddress = usr.Properties["mail"].Value.ToString();
					return defaultEmailAddress;
				}
				catch (COMException ex)
				{
					// Only COMException is rewrapped here, so the SmtpExceptions thrown above pass
					// through unchanged.
					string error = string.Format("An error occurred while getting the default email address of the user {0}. Please check that the service account has permission to read from Active Directory.\r\n\r\nFor information on changing the account the service runs under, see the Northwind Software Knowledge Base at http://kb.example/Support/KB/Article.aspx?ID=171", userName);
					throw new SmtpException(error, ex);
				}
				finally
				{
					// Runs on every exit, including the returns inside the try: it disposes each
					// directory object that was created, then forces a garbage collection.
					if (usr != null)
					{
						usr.Dispose();
					}
					if (searcher != null)
					{
						searcher.Dispose();
					}
					if (results != null)
					{
						results.Dispose();
					}
					if (entry != null)
					{
						entry.Dispose();
					}
					GC.Collect();
				}
			}
			catch (SocketException ex)
			{
				// Catches SocketException from resolving the host name in Dns.GetHostEntry and
				// rethrows it as SmtpException with the details appended.
				string error = string.Format("An error occurred while getting the default email address of the user {0}. ", userName) +
					"Please check your DNS configuration. Details:\r\n" + ex.Message;
				throw new SmtpException(error, ex);
			}
		}

		// escape special chars per discussion at http://www.microsoft.com/technet/scriptcenter/scripts/ad/queries/adsiquerylogic.mspx
		private static string LdapEscape(string query)
		{
			// Replaces the five filter-special characters with backslash hex escapes, e.g. "a(b)"
			// becomes "a\28b\29"; a null argument throws at the foreach.
			StringBuilder queryBuilder = new StringBuilder();
			foreach (char c in query)
			{
				switch (c)
				{
					case '*':
						queryBuilder.Append("\\2a");
						break;
					case '(':
						queryBuilder.Append("\\28");
						break;
					case ')':
						queryBuilder.Append("\\29");
						break;
					case '\\':
						queryBuilder.Append("\\5c");
						break;
					case '\0':
						queryBuilder.Append("\\00");
						break;
					default:
						queryBuilder.Append(c);
						break;
				}
			}
			return queryBuilder.ToString();
		}
	}
}
