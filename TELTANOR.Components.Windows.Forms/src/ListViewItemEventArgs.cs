/*
 * Pairs a list view item with the data object it shows, so handlers can reach both. Only this
 * assembly can create it.
 */
using System;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	public class ListViewItemEventArgs : EventArgs
	{
		private readonly ListViewItem listViewItem;
		private readonly object dataItem;

		internal ListViewItemEventArgs(ListViewItem listViewItem, object dataItem)
		{
			this.listViewItem = listViewItem;
			this.dataItem = dataItem;
		}

		public ListViewItem ListViewItem
		{
			get
			{
				return listViewItem;
			}
		}

		public object DataItem
		{
			get
			{
				return dataItem;
			}
		}
	}
}
