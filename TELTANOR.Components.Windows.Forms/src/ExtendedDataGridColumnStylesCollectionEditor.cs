using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// 	ExtendedDataGridColumnStylesCollectionEditor is a CollectionEditor of
	/// 	DataGridColumnStyles that includes Extended Columns for DataGrid
	/// </summary>
	public class ExtendedDataGridColumnStylesCollectionEditor : CollectionEditor
	{
		/// <summary>
		/// 	Initializes a new instance of the CollectionEditor class using the
		/// 	specified collection type.
		/// </summary>
		public ExtendedDataGridColumnStylesCollectionEditor(Type type)
			: base(type)
		{
		}

		/// <summary>
		/// 	Creates the new data types that this collection editor can contain.
		/// 	Overrides CreateNewItemTypes.
		/// </summary>
		/// <returns></returns>
		protected override Type[] CreateNewItemTypes()
		{
			// The order of this array is the order of the types offered in the designer's add
			// list.
			return new Type[]{ 
								 typeof (ExtendedDataGridTextBoxColumn)
								 ,typeof(DataGridBoolColumn)
								 ,typeof(ExtendedDataGridComboBoxColumn)
								 ,typeof(ExtendedDataGridButtonColumn)
								 ,typeof(ExtendedDataGridImageColumn)
							 };
		}
	}
}
