using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// The SMTP addresses of a user, primary address first, with the address the server sends from
	/// by default.
	/// </summary>
	public class SmtpAddressList : ReadOnlyCollection<string>
	{
		private readonly string defaultAddress;

		public SmtpAddressList(IList<string> addresses, string defaultAddress)
			: base(addresses)
		{
			this.defaultAddress = defaultAddress;
		}

		/// <summary>
		/// The primary SMTP address, which the server sends from when no address is forced.
		/// </summary>
		public string DefaultAddress
		{
			get { return defaultAddress; }
		}
	}
}
