namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Window messages of the common controls.
	/// </summary>
	internal enum CommonWindowMessages
	{
		EM_SETMARGINS = 0xD3
	}
}
