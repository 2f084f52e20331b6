using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// 	Grid column that edits its values with a drop down list and displays the
	/// 	text of the matching list item.
	/// </summary>
	public class ExtendedDataGridComboBoxColumn : ExtendedDataGridTextBoxColumn
	{
		private ExtendedDataGridComboBox comboBox = null;
		private CurrencyManager source;
		private int rowNum;
		/// <summary>
		/// Guards the BeforeSort subscription so it is added once, on first value read.
		/// </summary>
		private bool hasSetBeforeSortEventHandler = false;
		private event EventHandler commitChange;

		#region properties

		/// <summary>
		/// <para>
		/// 	Gets the ComboBox used to edit the DataGridTextBoxColumn. This allows you to set
		/// 	properties for the combo box. Do not set the SelectedValue property. Use the
		/// 	SelectedItem property instead.
		/// </para>
		/// <para>
		/// 	New in-cell controls will be created if any of the following is set on the ComboBox:
		/// 	ComboBox.Dock, ComboBox.Anchor, ComboBox.Width, ComboBox.Height.
		/// </para>
		/// </summary>
		[Browsable(false)]
		public ComboBox ComboBox
		{
			get { return comboBox; }
		}

		/// <summary>
		/// 	Gets or sets a string that specifies the property to display for the ComboBox.
		/// 	This directly sets the DisplayMember property of the Combo Box and is used to
		/// 	populate the drop down list.
		/// </summary>
		/// <value>
		/// 	The name of the class property to displays in the grid. The default
		///     is a null reference (Nothing in Visual Basic).
		/// </value>
		/// <exception cref="System.ArgumentException">
		/// 	The value for the property is not valid.
		/// </exception>
		[Category("Data")]
		[DefaultValue("")]
		[Editor("System.Windows.Forms.Design.DataMemberFieldEditor", typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter("System.Windows.Forms.Design.DataMemberFieldConverter")]
		public string DisplayMember
		{
			get
			{
				return ComboBox.DisplayMember;
			}
			set
			{
				ComboBox.DisplayMember = value;
			}
		}

		/// <summary>
		/// 	Gets or sets the property to use as the actual value the ComboBox.
		/// 	This directly sets the ValueMember property of the ComboBox and is used to
		/// 	populate the drop down list.
		/// </summary>
		/// <value>
		/// 	The name of the class property that holds the value to be
		///     actually retrieved and used in the database not displayed. The default
		///     is a null reference (Nothing in Visual Basic).
		/// </value>
		/// <exception cref="System.ArgumentException">
		/// 	The value for the property is not valid.
		/// </exception>
		[Category("Data")]
		[DefaultValue("")]
		[Editor("System.Windows.Forms.Design.DataMemberFieldEditor", typeof(System.Drawing.Design.UITypeEditor))]
		public string ValueMember
		{
			get
			{
				return ComboBox.ValueMember;
			}
			set
			{
				ComboBox.ValueMember = value;
			}
		}

		/// <summary>
		/// 	Gets or sets the data source that the ComboBox is displaying data for.
		/// 	This directly sets the DataSource property of the ComboBox and is used to
		/// 	populate the drop down list.
		/// </summary>
		/// <value>
		/// 	An Object representing the data source. The default is a null reference.
		/// </value>
		/// <exception cref="System.ArgumentException">
		/// 	The value for the property is not valid.
		/// </exception>
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Data")]
		[DefaultValue((string)null)]
		[TypeConverter("System.Windows.Forms.Design.DataSourceConverter")]
		public object DataSource
		{
			get
			{
				return ComboBox.DataSource;
			}
			set
			{
				ComboBox.DataSource = value;
			}
		}

		/// <summary>
		/// 	Occurs each time the column commits an edit.
		/// </summary>
		[Browsable(false)]
		public event EventHandler CommitChange
		{
			add
			{
				commitChange += value;
			}
			
			remove
			{
				commitChange -= value;
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the ExtendedDataGridComboBoxColumn class.
		/// </summary>
		public ExtendedDataGridComboBoxColumn()
		{
			InitializeComponent();
			comboBox = new ExtendedDataGridComboBox();
			// DropDownList limits input to list items, so SelectedValue always comes from the
			// list.
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Leave += new EventHandler(comboBox_Leave);
			comboBox.SelectionChangeCommitted += new EventHandler (comboBox_SelectionChangeCommitted);
		}
		#endregion
		#region dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#region private variables
		private bool isEditing = false;
		#endregion
		#region methods

		/// <summary>
		/// 	Gets the minimum heigh of the column which is the preferred height of the combo box plus two.
		/// </summary>
		/// <returns></returns>
		protected override int GetMinimumHeight()
		{
			return comboBox.PreferredHeight + 2;
		}

		/// <summary>
		/// 	Gets the combo box's preferred height.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return comboBox.PreferredHeight + 2;
		}

		/// <summary>
		/// Called when the column has to concede focus
		/// </summary>
		protected override void ConcedeFocus()
		{
			if (comboBox.Visible)
				comboBox.Hide();
   
			base.ConcedeFocus ();
		}

		/// <summary>
		/// 	Commits the edit and hides the ComboBox when focus leaves it.
		/// </summary>
		private void comboBox_Leave(object sender, EventArgs e)
		{
			if (isEditing)
			{
				// The edit is written using the source and row saved by Edit, since Leave has no
				// row of its own.
				SetColumnValueAtRow (source, rowNum, comboBox.SelectedValue);
				isEditing = false;				
				// call Invalidate so we get an instant update
				Invalidate ();
			}
			comboBox.Hide();

			if (DataGridTableStyle.DataGrid is ExtendedDataGrid)
			{
				ExtendedDataGrid grid = (ExtendedDataGrid)DataGridTableStyle.DataGrid;
				// Each scroll handler added in Edit is removed here so handlers do not pile up
				// across edits.
				grid.BeforeScroll -= new EventHandler(extendedDataGrid_BeforeScroll);
			}
			else
			{
				DataGridTableStyle.DataGrid.Scroll -= new EventHandler(DataGrid_Scroll);
			}
		}

		/// <summary>
		/// 	Marks the column as being edited when the selection is changed and keeps
		/// 	the selected index.
		/// </summary>
		private void comboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			isEditing = true;
			int originalIndex = comboBox.SelectedIndex;
			// ColumnStartedEditing can move the selection, so the user's pick is saved and put
			// back.
			base.ColumnStartedEditing((Control)sender);
			if (comboBox.SelectedIndex != originalIndex)
			{
				comboBox.SelectedIndex = originalIndex;
			}
		}

		/// <summary>
		/// 	Positions the ComboBox over the TextBox so it looks like the cell
		/// 	is being edited.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="bounds"></param>
		/// <param name="readOnly"></param>
		/// <param name="instantText"></param>
		/// <param name="cellIsVisible"></param>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			base.Edit (source, rowNum, bounds, readOnly, instantText, cellIsVisible);
			this.rowNum = rowNum;
			this.source = source;
			
			comboBox.Location = new Point (TextBox.Location.X - 1, TextBox.Location.Y - 1);
			comboBox.Size = new Size (TextBox.Size.Width + 2, comboBox.Size.Height);
			// The cell shows display text, so the list item is found by its exact display string;
			// -1 clears the selection when none matches.
			comboBox.SelectedIndex = comboBox.FindStringExact(TextBox.Text);
			comboBox.Text = TextBox.Text;
			comboBox.Show();
			// The text box is hidden so only the combo box is visible over the cell.
			TextBox.Hide();
			
			if (DataGridTableStyle.DataGrid is ExtendedDataGrid)
			{
				ExtendedDataGrid grid = (ExtendedDataGrid)DataGridTableStyle.DataGrid;
				grid.BeforeScroll += new EventHandler(extendedDataGrid_BeforeScroll);
			}
			else
			{
				DataGridTableStyle.DataGrid.Scroll += new EventHandler(DataGrid_Scroll);
			}
			comboBox.BringToFront();
			comboBox.Focus();
		}

		/// <summary>
		/// 	Abort editing and remove the event handlers.
		/// </summary>
		/// <param name="rowNum"></param>
		protected override void Abort(int rowNum)
		{
			// reset the editing flag
			isEditing = false;
			base.Abort (rowNum);
		}

		/// <summary>
		/// 	Commits any editing and removes the event handlers.
		/// </summary>
		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			if (isEditing)
			{
				isEditing = false;
				// this can fire for unedited columns - unless we surround it with
				// IsEditing, IsEdiable.
				base.SetColumnValueAtRow(dataSource, rowNum, comboBox.SelectedValue);
			}
			
			// CommitChange fires on every commit, edited or not.
			if (commitChange != null)
			{
				commitChange (this, EventArgs.Empty);
			}
			
			return true;
		}

		/// <summary>
		/// 	Gets the value to be displayed in the DataGrid. This method searches through the
		/// 	combo box's items and finds the item that holds the value of the column. Then it retrieves
		/// 	the corresponding value corresponding to the DataMember property of the combo box. This
		/// 	is the value displayed in the grid.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <returns></returns>
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			if (!hasSetBeforeSortEventHandler && DataGridTableStyle.DataGrid is ExtendedDataGrid)
			{
				hasSetBeforeSortEventHandler = true;
				ExtendedDataGrid grid = (ExtendedDataGrid) DataGridTableStyle.DataGrid;
				grid.BeforeSort += new SortEventHandler(extendedDataGrid_BeforeSort);
			}

			// Without a BindingContext the combo box cannot read its list, so it is put into the
			// grid to get one.
			if (comboBox.BindingContext == null)
			{
				comboBox.Parent = this.TextBox.Parent;
				TextBox.Hide();
				comboBox.Show();
				comboBox.BringToFront();
				comboBox.Focus();
			}
			object returnValue = DBNull.Value;
			if (comboBox.BindingContext != null && comboBox.DataSource != null)
			{
				object textBoxValue = base.GetColumnValueAtRow(source, rowNum);
			
				CurrencyManager comboManager = (CurrencyManager) comboBox.BindingContext[comboBox.DataSource];
				foreach (object o in comboBox.Items)
				{
                    object obj = DataBindingHelpers.GetItemPropertyValue(o, comboBox.ValueMember, comboManager);
					// Every item is checked and the last match wins; with no match the cell shows
					// DBNull, so NullText.
					if (obj.Equals(textBoxValue))
					{
						returnValue = DataBindingHelpers.GetItemPropertyValue(o, comboBox.DisplayMember, comboManager);
					}
				}
			}			
			// fix the control if it screws up
			if (comboBox.Location.X == 0 && comboBox.Location.Y == 0)
			{
				comboBox.Hide ();
			}
			return returnValue;
		}

		/// <summary>
		/// 	Uses the combo box's SelectedValue property to get the value to store in the data.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="value"></param>
		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
			// Writes happen only during an edit, and the value passed in is ignored in favour of
			// the selected list value.
			if (isEditing)
			{
				base.SetColumnValueAtRow(source, rowNum, comboBox.SelectedValue);
			}
		}

		/// <summary>
		/// 	Hide the combo box when the grid is scrolled.
		/// </summary>
		private void extendedDataGrid_BeforeScroll(object sender, EventArgs e)
		{
			HandleDataGridScroll ();
		}

		private void DataGrid_Scroll(object sender, EventArgs e)
		{
			HandleDataGridScroll ();
		}

		private void HandleDataGridScroll()
		{
			if (comboBox.Visible)
				comboBox.Hide ();
		}
	
		private void extendedDataGrid_BeforeSort(object sender, SortEventArgs e)
		{
			if (DataGridTableStyle.GridColumnStyles[e.ColumnIndex] == this)
			{
				// Sorting on this column is cancelled, since stored values would order differently
				// from the displayed text.
				e.Cancel = true;
			}
		}

		#endregion
   }
}
