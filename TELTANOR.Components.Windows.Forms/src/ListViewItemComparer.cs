using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Orders the items of an <see cref="ExtendedListView"/> by one column: by the bound values where
	/// the items carry their data item and the column a mapping name, else by the cell text.
	/// </summary>
	internal class ListViewItemComparer : IComparer
	{
		private readonly ExtendedColumnHeader column;
		private readonly SortOrder sortOrder;

		public ListViewItemComparer(ExtendedColumnHeader column, SortOrder sortOrder)
		{
			this.column = column;
			this.sortOrder = sortOrder;
		}

		public int Compare(object x, object y)
		{
			if (sortOrder == SortOrder.None)
				return 0;
			var itemX = (ListViewItem)x;
			var itemY = (ListViewItem)y;

			int result;
			object valueX = GetValue(itemX);
			object valueY = GetValue(itemY);
			if (valueX is IComparable && valueY != null && valueX.GetType() == valueY.GetType())
				result = ((IComparable)valueX).CompareTo(valueY);
			else
				result = string.Compare(GetText(itemX), GetText(itemY), StringComparison.CurrentCulture);

			return sortOrder == SortOrder.Descending ? -result : result;
		}

		private object GetValue(ListViewItem item)
		{
			if (item.Tag == null || column.MappingName == null)
				return null;
			PropertyDescriptor property = TypeDescriptor.GetProperties(item.Tag).Find(column.MappingName, true);
			if (property == null)
				return null;
			object value = property.GetValue(item.Tag);
			return value == DBNull.Value ? null : value;
		}

		private string GetText(ListViewItem item)
		{
			int index = column.Index;
			if (index < 0 || index >= item.SubItems.Count)
				return string.Empty;
			return item.SubItems[index].Text;
		}
	}
}
