using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// A column of the <see cref="ExtendedListView"/> bound to a property of the data items.
	/// </summary>
	public class ExtendedColumnHeader : ColumnHeader
	{
		/// <summary>
		/// Gets or sets the name of the property shown in the column.
		/// </summary>
		[Category("Data"), DefaultValue(null), Description("The property of the data item shown in the column.")]
		public string MappingName { get; set; }

		/// <summary>
		/// Gets or sets the format string of the values (for example "N2" or "d").
		/// </summary>
		[Category("Appearance"), DefaultValue(null), Description("The format string of the values.")]
		public string Format { get; set; }
	}
}
