using System.ComponentModel;

namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
	/// <summary>
	///   Identifies supported telephone applications that may be registered as the default
	///   handlers for the <c>callto</c> and <c>tel</c> URL protocols.
	/// </summary>
	public enum TelephoneApp
	{
		/// <summary>
		///   The ClickToDial Tray is the default handler for the selected protocol.
		/// </summary>
		[Description("Click to Dial Tray")]
		ClickToDialTray,

		/// <summary>
		///   Skype for Business is the default handler for the selected protocol.
		/// </summary>
		[Description("Skype for Business 2016")]
		SkypeForBusiness2016,

		/// <summary>
		///   Microsoft Lync 2013 is the default handler for the selected protocol.
		/// </summary>
		[Description("Lync 2013")]
		Lync2013,

		/// <summary>
		///   Microsoft Lync 2010 is the default handler for the selected protocol.
		/// </summary>
		[Description("Lync 2010")]
		Lync2010,

		/// <summary>
		///   Skype is the default handler for the selected protocol.
		/// </summary>
		Skype,

		/// <summary>
		///   Neither the ClickToDial Tray nor Skype for Business nor Lync is the default
		///   handler for the selected protocol.
		/// </summary>
		Other,
	}
}
