// Stand-in for the Office core interop assembly's contact card (Microsoft.Office.Core.IMsoContactCard), the context
// of a contact card's context menu.
namespace Microsoft.Office.Core
{
	/// <summary>What a contact card's address is.</summary>
	public enum MsoContactCardAddressType
	{
		msoContactCardAddressTypeUnknown = 0,
		msoContactCardAddressTypeOutlook = 1,
		msoContactCardAddressTypeSMTP = 2,
		msoContactCardAddressTypeIM = 3
	}

	/// <summary>A contact card: an SMTP address, or the entry ID of an Outlook address entry.</summary>
	public interface IMsoContactCard
	{
		string Address { get; }

		MsoContactCardAddressType AddressType { get; }
	}
}
