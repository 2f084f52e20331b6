namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Specifies constants defining the balloon tip marker.
	/// </summary>
	public enum BalloonIcon
	{
		/// <summary>
		/// No tip marker
		/// </summary>
		None = 0,
		/// <summary>
		/// Information tip marker.
		/// </summary>
		Information = 1,
		/// <summary>
		/// Warning tip marker.
		/// </summary>
		Warning = 2,
		/// <summary>
		/// Error tip marker.
		/// </summary>
		Error = 3,
	}
}
