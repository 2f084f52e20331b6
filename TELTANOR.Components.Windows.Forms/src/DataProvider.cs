namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Simple enum for indicating a data provider
	/// </summary>
	public enum DataProvider
	{
		/// <summary>
		/// This a microsoft sql server provider
		/// </summary>
		Sql,
		/// <summary>
		/// This is a microsoft jet engine provider
		/// </summary>
		Jet
	}
}
