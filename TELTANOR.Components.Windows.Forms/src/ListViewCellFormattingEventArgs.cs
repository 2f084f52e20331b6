/*
 * Carries a value and its desired type for formatting one list view cell, together with the cell's
 * column and row. Only this assembly can create it, and the constructor takes the column before
 * the row.
 */
using System;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	public class ListViewCellFormattingEventArgs : ConvertEventArgs
	{
		private readonly int rowIndex;
		private readonly int columnIndex;

		internal ListViewCellFormattingEventArgs(object value, Type desiredType, int columnIndex, int rowIndex)
			:base(value, desiredType)
		{
			this.columnIndex = columnIndex;
			this.rowIndex = rowIndex;
		}

		public int RowIndex
		{
			get { return rowIndex; }
		}

		public int ColumnIndex
		{
			get { return columnIndex; }
		}
	}
}
