namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// An object selected in the <see cref="ActiveDirectoryObjectPickerDialog"/>.
	/// </summary>
	public class ActiveDirectoryObject
	{
		/// <summary>
		/// Gets or sets the object's name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the object's principal name.
		/// </summary>
		public string UserPrincipalName { get; set; }

		/// <summary>
		/// Gets or sets the object's class (user, group, computer).
		/// </summary>
		public string ClassName { get; set; }
	}
}
