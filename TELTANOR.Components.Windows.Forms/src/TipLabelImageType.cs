namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Specifies constants defining the image to be used for a <see cref="TipLabel"/>.
	/// </summary>
	public enum TipLabelImageType
	{
		/// <summary>
		/// Use the standard information icon.
		/// </summary>
		Information,
		/// <summary>
		/// Use the standard warning icon.
		/// </summary>
		Warning,
		/// <summary>
		/// Use the standard error icon.
		/// </summary>
		Error,
		/// <summary>
		/// Dont use a standard icon, custom image will exist.
		/// </summary>
		Custom,
	}
}
