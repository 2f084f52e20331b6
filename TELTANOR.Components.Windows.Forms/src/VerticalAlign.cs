namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Specifies constants that determine how user interface elements are vertically aligned.
	/// </summary>
	internal enum VerticalAlign
	{
		/// <summary>
		/// Aligns elements to the top.
		/// </summary>
		Top,
		/// <summary>
		/// Aligns elements to the middle.
		/// </summary>
		Middle,
		/// <summary>
		/// Aligns elements to the bottom.
		/// </summary>
		Bottom
	}
}
