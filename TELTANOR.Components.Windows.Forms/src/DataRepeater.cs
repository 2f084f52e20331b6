using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Repeats a <see cref="DataRepeaterRow"/> template for each item of a list: one row per item,
	/// stacked from the top, then a blank row that adds a new item when edited, then a footer that is
	/// always the last child.
	/// </summary>
	[Designer(typeof(DataRepeaterDesigner))]
	public class DataRepeater : Panel
	{
		#region Fields
		private object dataSource;
		private string dataMember = string.Empty;
		private Type templateRow;
		private bool cancelItemChanged;
		private CurrencyManager currencyManager;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DataRepeater"/> class.
		/// </summary>
		public DataRepeater()
		{
			AutoScroll = true;
			BorderStyle = BorderStyle.Fixed3D;
		}

		#region Properties
		/// <summary>
		/// Gets whether the repeater is being designed.
		/// </summary>
		[Browsable(false)]
		public bool IsInDesignMode
		{
			get { return DesignMode; }
		}

		/// <summary>
		/// Gets or sets the list whose items the rows show.
		/// </summary>
		[Category("Data"), DefaultValue(null), AttributeProvider(typeof(IListSource))]
		public object DataSource
		{
			get { return dataSource; }
			set
			{
				dataSource = value;
				DataBind();
			}
		}

		/// <summary>
		/// Gets or sets the list of the data source whose items the rows show.
		/// </summary>
		[Category("Data"), DefaultValue("")]
		public string DataMember
		{
			get { return dataMember; }
			set
			{
				dataMember = value ?? string.Empty;
				DataBind();
			}
		}

		/// <summary>
		/// Gets or sets the type of <see cref="DataRepeaterRow"/> created for each item.
		/// </summary>
		[Category("Appearance"), DefaultValue(null)]
		public Type TemplateRow
		{
			get { return templateRow; }
			set
			{
				templateRow = value;
				DataBind();
			}
		}

		/// <summary>
		/// Gets or sets whether changes of the list are left to the row that makes them; while set,
		/// the repeater does not rebuild its rows.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CancelItemChanged
		{
			get { return cancelItemChanged; }
			set { cancelItemChanged = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Repaints the rows, so their edit, error, current and new glyphs are up to date.
		/// </summary>
		public void InvalidateEditStatus()
		{
			foreach (Control control in Controls)
				control.Invalidate();
		}

		/// <summary>
		/// Creates the rows for the items of the list.
		/// </summary>
		public void DataBind()
		{
			// Reading the binding context can create it and so raise BindingContextChanged, which
			// binds again; it is read before the rows are rebuilt.
			BindingContext bindingContext = BindingContext;
			if (currencyManager != null)
			{
				currencyManager.ListChanged -= currencyManager_ListChanged;
				currencyManager.PositionChanged -= currencyManager_PositionChanged;
				currencyManager = null;
			}

			SuspendLayout();
			while (Controls.Count > 0)
			{
				Control control = Controls[Controls.Count - 1];
				Controls.Remove(control);
				control.Dispose();
			}
			AutoScrollPosition = Point.Empty;

			if (dataSource != null && templateRow != null && bindingContext != null && !IsInDesignMode)
			{
				currencyManager = (CurrencyManager)bindingContext[dataSource, dataMember];
				currencyManager.ListChanged += currencyManager_ListChanged;
				currencyManager.PositionChanged += currencyManager_PositionChanged;

				int y = 0;
				for (int i = 0; i < currencyManager.Count; i++)
					y += CreateRow(i, y).Height;

				if (currencyManager.List is IBindingList ? ((IBindingList)currencyManager.List).AllowNew : !currencyManager.List.IsFixedSize)
				{
					DataRepeaterRow newRow = CreateRow(currencyManager.Count, y);
					newRow.IsNew = true;
					newRow.CancelEditHandler = false;
					y += newRow.Height;
				}

				var footer = new Panel();
				footer.Location = new Point(0, y);
				footer.Size = new Size(Math.Max(0, Width - 21), 15);
				Controls.Add(footer);
			}
			ResumeLayout(true);
		}

		private DataRepeaterRow CreateRow(int index, int y)
		{
			var row = (DataRepeaterRow)Activator.CreateInstance(templateRow);
			row.Index = index;
			row.Location = new Point(0, y);
			if (row.AutoSize)
				row.Width = Width - (BorderStyle == BorderStyle.Fixed3D ? 21 : 19);
			Controls.Add(row);
			return row;
		}
		#endregion

		#region Event handlers
		protected override void OnBindingContextChanged(EventArgs e)
		{
			base.OnBindingContextChanged(e);
			DataBind();
		}

		private void currencyManager_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Rows keep their own values up to date; only a change of the items themselves rebuilds them.
			if (!cancelItemChanged && e.ListChangedType != ListChangedType.ItemChanged)
				DataBind();
		}

		private void currencyManager_PositionChanged(object sender, EventArgs e)
		{
			InvalidateEditStatus();
		}
		#endregion
	}
}
