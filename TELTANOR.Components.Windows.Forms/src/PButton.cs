namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Check box part and states of the "Button" theme class.
	/// </summary>
	internal enum PButton
	{
		CHECKBOX = 3,
		UNCHECKED = 1,
		UNCHECKEDHOT = 2,
		UNCHECKEDPRESSED = 3,
		UNCHECKEDDISABLED = 4,
		CHECKED = 5,
		CHECKEDHOT = 6,
		CHECKEDPRESSED = 7,
		CHECKEDDISABLED = 8,
		MIXED = 9,
		MIXEDHOT = 10,
		MIXEDPRESSED = 11,
		MIXEDDISABLED = 12
	}
}
