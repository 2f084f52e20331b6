using System;
using System.Collections.ObjectModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// The columns of an <see cref="ExtendedListView"/>. Every change raises <see cref="ListChanged"/>,
	/// except between <see cref="BeginUpdate"/> and <see cref="EndUpdate"/>.
	/// </summary>
	public class ExtendedColumnHeaderCollection : Collection<ExtendedColumnHeader>
	{
		private int updateCount;

		/// <summary>
		/// Occurs when a column is added, removed or replaced.
		/// </summary>
		public event EventHandler ListChanged;

		protected virtual void OnListChanged(EventArgs e)
		{
			if (updateCount == 0 && ListChanged != null)
				ListChanged(this, e);
		}

		/// <summary>
		/// Stops raising <see cref="ListChanged"/> until <see cref="EndUpdate"/>.
		/// </summary>
		public void BeginUpdate()
		{
			updateCount++;
		}

		/// <summary>
		/// Raises <see cref="ListChanged"/> again on later changes.
		/// </summary>
		public void EndUpdate()
		{
			if (updateCount > 0)
				updateCount--;
		}

		/// <summary>
		/// Adds the columns of another collection.
		/// </summary>
		public void AddRange(ExtendedColumnHeaderCollection columns)
		{
			BeginUpdate();
			foreach (ExtendedColumnHeader column in columns)
				Add(column);
			EndUpdate();
			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Copies the columns to an array.
		/// </summary>
		public ExtendedColumnHeader[] ToArray()
		{
			var array = new ExtendedColumnHeader[Count];
			CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Creates a collection of copies of the columns, for use in another list view.
		/// </summary>
		public ExtendedColumnHeaderCollection Clone()
		{
			var clone = new ExtendedColumnHeaderCollection();
			foreach (ExtendedColumnHeader column in this)
			{
				clone.Add(new ExtendedColumnHeader
				{
					Text = column.Text,
					Width = column.Width,
					TextAlign = column.TextAlign,
					ImageIndex = column.ImageIndex,
					MappingName = column.MappingName,
					Format = column.Format
				});
			}
			return clone;
		}

		protected override void InsertItem(int index, ExtendedColumnHeader item)
		{
			base.InsertItem(index, item);
			OnListChanged(EventArgs.Empty);
		}

		protected override void SetItem(int index, ExtendedColumnHeader item)
		{
			base.SetItem(index, item);
			OnListChanged(EventArgs.Empty);
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnListChanged(EventArgs.Empty);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnListChanged(EventArgs.Empty);
		}
	}
}
