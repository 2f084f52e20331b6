namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
	/// <summary>
	///   Identifies the desired behavior to take when updating an IP phone's display.
	/// </summary>
	public enum IPPhoneDisplayState
	{
		/// <summary>
		///   Turns on the default IP phone display. This typically shows the current date and
		///   time.
		/// </summary>
		On,

		/// <summary>
		///   Turns off the IP phone display. This prevents any messages from being displayed
		///   on the phone.
		/// </summary>
		Off,

		/// <summary>
		///   Clears any non-default messages shown on the IP phone display, and allows the
		///   phone to display its default messages again.
		/// </summary>
		Default,
	}
}
