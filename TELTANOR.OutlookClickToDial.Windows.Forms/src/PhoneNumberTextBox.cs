using System.Windows.Forms;

namespace TELTANOR.OutlookClickToDial.Windows.Forms
{
	/// <summary>
	///   The text box of the options dialog in which a phone number is typed to try the dialing
	///   rules. It takes the number in any written form, such as "+1 (212) 555-0100": the
	///   dialing rules remove everything but digits and plus signs.
	/// </summary>
	public class PhoneNumberTextBox : TextBox
	{
	}
}
