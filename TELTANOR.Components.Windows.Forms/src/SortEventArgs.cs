using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Data of a cancelable sort on a column.
	/// </summary>
	public class SortEventArgs : CancelEventArgs
	{
		private int columnIndex;

		/// <summary>
		/// Gets or sets the index of the column to sort by.
		/// </summary>
		public int ColumnIndex
		{
			get { return columnIndex; }
			set { columnIndex = value; }
		}
	}

	/// <summary>
	/// Handles a cancelable sort.
	/// </summary>
	public delegate void SortEventHandler(object sender, SortEventArgs e);
}
