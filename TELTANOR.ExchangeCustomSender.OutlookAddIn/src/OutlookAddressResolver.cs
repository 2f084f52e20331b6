/*
 * Builds an ordered list of SMTP addresses for one Outlook recipient from a string-array property
 * of its Exchange user, placing the "SMTP:" entry first as primary, followed by the sorted "smtp:"
 * entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	public class OutlookAddressResolver
	{
		readonly Recipient recipient;

		public OutlookAddressResolver(Recipient recipient)
		{
			this.recipient = recipient;
		}

		public SmtpAddressList GetSmtpAddresses()
		{
			var entry = recipient.AddressEntry;

			var user = entry.GetExchangeUser();

			string[] addresses = (string[])user.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x800F101E");

			string primaryAddress = null;

			var nonPrimaryAddresses = new List<string>();

			if (addresses == null)
			{
				string message = "Unable to load the list of email addresses.";
				throw new InvalidOperationException(message);
			}

			// Matching is case-sensitive, so entries with other prefixes are skipped; if several
			// start with "SMTP:", the last wins.
			foreach (string address in addresses)
			{
				if (address.StartsWith("SMTP:", StringComparison.InvariantCulture))
				{
					string smtpAddress = address.Substring(5, address.Length - 5);
					primaryAddress = smtpAddress;
				}
				else if (address.StartsWith("smtp:", StringComparison.InvariantCulture))
				{
					string smtpAddress = address.Substring(5, address.Length - 5);
					nonPrimaryAddresses.Add(smtpAddress);
				}
			}

			// Sorting before inserting keeps the primary at index 0.
			nonPrimaryAddresses.Sort();

			if (primaryAddress != null)
			{
				nonPrimaryAddresses.Insert(0, primaryAddress);
			}

			if (nonPrimaryAddresses.Count == 0 && user.PrimarySmtpAddress != null)
			{
				nonPrimaryAddresses.Add(recipient.Address);
			}

			// Without an "SMTP:" entry, the first element is used; e.g. "smtp:b@x" and "smtp:a@x"
			// sort so a@x becomes primary.
			if (primaryAddress == null && nonPrimaryAddresses.Count > 0)
			{
				primaryAddress = nonPrimaryAddresses[0];
			}

			return new SmtpAddressList(nonPrimaryAddresses, primaryAddress);
		}
	}
}
