using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Extended combo box item collection.
	/// </summary>
	[TypeConverter(typeof(CollectionConverter))]
	public class ExtendedComboBoxItemCollection : Collection<ExtendedComboBoxItem>
	{
		/// <summary>
		/// The owning combo box, handed to every item added so the items can read its font and
		/// image list and change its draw mode.
		/// </summary>
		private ExtendedComboBox extendedComboBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedComboBoxItemCollection"/> class.
		/// </summary>
		/// <param name="extendedComboBox">The extended combo box.</param>
		public ExtendedComboBoxItemCollection(ExtendedComboBox extendedComboBox)
		{
			this.extendedComboBox = extendedComboBox;
		}

		/// <summary>
		/// Private backing delegate behind the public ListChanged accessors.
		/// </summary>
		private event EventHandler listChanged;

		/// <summary>
		/// Occurs when the list changes.
		/// </summary>
		public event EventHandler ListChanged
		{
			add { this.listChanged += value; }
			remove { this.listChanged -= value; }
		}

		/// <summary>
		/// Raises the <see cref="E:ListChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void OnListChanged(EventArgs e)
		{
			// The event may have no subscribers, in which case nothing is raised.
			if (this.listChanged != null)
				this.listChanged(this, e);
		}

		/// <summary>
		/// Adds the range of extended combo box items to the collection.
		/// </summary>
		/// <param name="extendedComboBoxItems">The extended combo box items.</param>
		public void AddRange(ExtendedComboBoxItem[] extendedComboBoxItems)
		{
			// Collection<T> built with its parameterless constructor wraps a List<T>, so this cast
			// holds; adding through the inner list skips InsertItem, so owners are set and the
			// event is raised here instead.
			List<ExtendedComboBoxItem> list = (List<ExtendedComboBoxItem>)Items;
			list.AddRange(extendedComboBoxItems);

			// Owners are assigned after the items are already in the list; one ListChanged is
			// raised for the whole range rather than one per item.
			foreach (ExtendedComboBoxItem extendedComboBoxItem in extendedComboBoxItems)
				extendedComboBoxItem.ExtendedComboBox = this.extendedComboBox;

			// An empty array still raises ListChanged once.
			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Copies the elements of the collection to a new array.
		/// </summary>
		/// <returns>An array containing copies of the elements of the collection.</returns>
		public ExtendedComboBoxItem[] ToArray()
		{
			// Same inner List<T> as in AddRange; the returned array is a new array, but the items
			// in it are the same instances.
			List<ExtendedComboBoxItem> list = (List<ExtendedComboBoxItem>)Items;
			return list.ToArray();
		}

		internal bool ContainsFontDefinition()
		{
			// Stops at the first item that holds a font of its own; the Font getter never returns
			// null, since it falls back to the owner's font.
			foreach (ExtendedComboBoxItem extendedComboBoxItem in this)
			{
				if (extendedComboBoxItem.ShouldSerializeFont())
					return true;
			}
			return false;
		}

		/// <summary>
		/// Inserts the element into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
		/// <param name="item">The object to insert.</param>
		protected override void InsertItem(int index, ExtendedComboBoxItem item)
		{
			// The owner is assigned before the base insert, so the item can already see the combo
			// box once it is in the list.
			item.ExtendedComboBox = this.extendedComboBox;
			base.InsertItem(index, item);
			
			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Replaces the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to replace.</param>
		/// <param name="item">The new value for the element at the specified index. The value can be null for reference types.</param>
		protected override void SetItem(int index, ExtendedComboBoxItem item)
		{
			// Every replacement raises ListChanged, even when the same item is written back.
			if (item != null)
				item.ExtendedComboBox = this.extendedComboBox;
			base.SetItem(index, item);

			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Removes the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		protected override void RemoveItem(int index)
		{
			// ListChanged is raised only after the base removal, so handlers see the shortened
			// list.
			base.RemoveItem(index);

			OnListChanged(EventArgs.Empty);
		}
	}
}
