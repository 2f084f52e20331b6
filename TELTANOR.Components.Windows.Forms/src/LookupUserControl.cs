using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Text box plus "..." button that resolves typed text to one record's value, and also serves
	/// as a DataGridView cell editor. SelectedValue holds the resolved value; it is null whenever
	/// the text has not been resolved.
	/// </summary>
	public class LookupUserControl : System.Windows.Forms.UserControl, System.Windows.Forms.IDataGridViewEditingControl
	{
		#region Fields

		private string recordType;

		private string pluralRecordType;

		private string displayMember;

		private string valueMember;

		private IAsyncLookupList dataSource;

		private object selectedValue;

		private object nullValue;

		private int lookupFormWidth;

		private bool isSettingInitialValue;

		private event EventHandler selectedValueChanged;

		private event EventHandler newRecord;

		private event EventHandler showDetails;

		private event EventHandler showAllRecords;

		#endregion //Fields

		public LookupUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.textBox.ParentLookupControl = this;
		}

		#region Public Properties

		[
		DefaultValue(true)
		]
		public bool ShowAllOption
		{
			get
			{
				return this.allMenuItem.Visible;
			}
			set
			{
				this.allMenuItem.Visible = value;
			}
		}

		[
		DefaultValue(true)
		]
		public bool ShowNewOption
		{
			get
			{
				return this.newMenuItem.Visible;
			}
			set
			{
				this.newMenuItem.Visible = value;
			}
		}

		[
		DefaultValue(null)
		]
		public string RecordType
		{
			get
			{
				return this.recordType;
			}
			set
			{
				if (this.recordType != value)
				{
					this.recordType = value;
					// The designer texts hold a {0} placeholder; for example "Lookup {0}..." with
					// "Customer" becomes "Lookup Customer...".
					this.lookupMenuItem.Text = string.Format(lookupMenuItem.Text, this.recordType);
					this.newMenuItem.Text = string.Format(newMenuItem.Text, this.recordType);
					this.detailsMenuItem.Text = string.Format(detailsMenuItem.Text, this.recordType);
				}
			}
		}

		[
		DefaultValue(null)
		]
		public string PluralRecordType
		{
			get
			{
				return this.pluralRecordType;
			}
			set
			{
				if (this.pluralRecordType != value)
				{
					this.pluralRecordType = value;
					// This uses a fixed format, so it follows every change of the plural name.
					this.allMenuItem.Text = string.Format("All {0}", this.pluralRecordType);
				}
			}
		}

		[
		DefaultValue(null),
		Description("The name of the property to display as text.")
		]
		public string DisplayMember
		{
			get
			{
				return this.displayMember;
			}
			set
			{
				this.displayMember = value;
				this.textBox.DisplayMember = value;
			}
		}

		[
		DefaultValue(null),
		Description("The name of the property to display as the actual value.")
		]
		public string ValueMember
		{
			get
			{
				return this.valueMember;
			}
			set
			{
				this.valueMember = value;
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public IAsyncLookupList DataSource
		{
			get
			{
				return this.dataSource;
			}
			set
			{
				if (this.dataSource != value)
				{
					this.dataSource = value;
					this.textBox.DataSource = value;

					//	Re-associate the selected value
					if (this.selectedValue != null && this.dataSource != null)
					{
						//	If there are no initial matches, or no current matches,
						//	then fill it now
						if (this.dataSource.Matches == null)
						{
							// don't want a handler trap here either
							try
							{
								this.dataSource.FillMatches(this.textBox.Text,
									KeywordSearchType.All);
							}
							catch (Exception e)
							{
								// Failures are shown rather than thrown, because this runs inside
								// a property setter.
								MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK,
									MessageBoxIcon.Error);
								return;
							}
						}
						if (this.dataSource.Matches.Count == 0) //no need to try to find the value, since we need to clear selection
						{
							this.selectedValue = null;
							this.OnSelectedValueChanged(EventArgs.Empty);
						}
						else
						{
							// The property is looked up on the first match's type and used for
							// every match, so all matches must share that member.
							Type type1 = this.dataSource.Matches[0].GetType();
							PropertyDescriptorCollection descriptors1 =
								TypeDescriptor.GetProperties(type1);
							PropertyDescriptor property = descriptors1.Find(this.valueMember, true);
							if (this.dataSource.Matches.SupportsSearching)
							{
								int index = this.dataSource.Matches.Find(property, this.selectedValue);
								if (index == -1)
								{
									//	If we've changed the data source, and
									//	we could not find a record that matches the
									//	previously-selected value, clear out our
									//	previously-set value.
									this.selectedValue = null;
									this.OnSelectedValueChanged(EventArgs.Empty);
								}
							}
							else
							{
								bool found = false;
								foreach (object match in this.dataSource.Matches)
								{
									object val = property.GetValue(match);
									// Boxed values never compare equal with ==, so Equals decides
									// when the references differ.
									if (val == this.selectedValue || (val == null && this.selectedValue == null) ||
										(val != null && val.Equals(this.selectedValue)))
									{
										found = true;
										break;
									}
								}
								if (!found)
								{
									this.selectedValue = null;
									this.OnSelectedValueChanged(EventArgs.Empty);
								}
							}
						}
					}
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public object SelectedValue
		{
			get
			{
				// Unresolved reads as NullValue when one is set, so a bound source gets its own
				// empty marker instead of null.
				if (this.selectedValue == null && this.nullValue != null)
					return this.nullValue;
				return this.selectedValue;
			}
			set
			{
				// DBNull from a bound source is treated as no selection.
				if (value == System.DBNull.Value)
					value = null;
				// Only a real change rewrites the text and raises SelectedValueChanged; assigning
				// an equal value does nothing.
				if ((this.selectedValue == null && value != null) ||
					(this.selectedValue != null && value == null) ||
					(this.selectedValue != null && value != null && !this.selectedValue.Equals(value)))
				{
					// A value equal to NullValue is stored as null, so reading it back returns
					// NullValue again.
					if (value != null && this.nullValue != null && value.Equals(this.nullValue))
						this.selectedValue = null;
					else
						this.selectedValue = value;
					// Without a data source the value is stored but the text is left as it is.
					if (this.dataSource != null)
					{
						// Raised so textBox_TextChanged keeps the value being assigned instead of
						// clearing it when the text is rewritten.
						this.isSettingInitialValue = true;
						if (this.selectedValue == null)
						{
							this.textBox.Text = string.Empty;
							this.textBox.Font = new Font(this.textBox.Font, FontStyle.Regular);
							this.textBox.ForeColor = SystemColors.ControlText;
						}
						else
						{
							this.textBox.Text = this.dataSource.GetDisplayName(this.selectedValue);
							// Underline marks resolved text, and the regular style marks empty
							// text.
							this.textBox.Font = new Font(this.textBox.Font, FontStyle.Underline);
							this.textBox.ForeColor = SystemColors.ControlText;
							this.detailsMenuItem.Enabled = true;
						}
						this.isSettingInitialValue = false;
					}
					this.OnSelectedValueChanged(EventArgs.Empty);
				}
			}
		}

		[
		DefaultValue(null)
		]
		public object NullValue
		{
			get
			{
				return this.nullValue;
			}
			set
			{
				this.nullValue = value;
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public string Text
		{
			get
			{
				return this.textBox.Text;
			}
		}

		[
		DefaultValue(false)
		]
		public bool ReadOnly
		{
			get
			{
				return this.textBox.ReadOnly;
			}
			set
			{
				if (this.textBox.ReadOnly != value)
				{
					this.textBox.ReadOnly = value;
					this.lookupButton.Enabled = !value;
				}
			}
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public ExtendedColumnHeaderCollection Columns
		{
			get
			{
				return this.columns;
			}
		}

		private readonly ExtendedColumnHeaderCollection columns =
			new ExtendedColumnHeaderCollection();

		[
		DefaultValue(true)
		]
		public bool ShowContextMenu
		{
			get
			{
				return this.showContextMenu;
			}
			set
			{
				this.showContextMenu = value;
			}
		}

		private bool showContextMenu = true; //defaults to true

		[
		DefaultValue(0)
		]
		public int LookupFormWidth
		{
			get
			{
				return this.lookupFormWidth;
			}
			set
			{
				this.lookupFormWidth = value;
			}
		}

		#endregion //Public Properties

		#region Internal Methods

		/// <summary>
		/// Called on validation. It only acts when nothing is resolved yet and text was typed, and
		/// it requires DataSource to be set.
		/// </summary>
		internal void SetSelectedValue()
		{
			//	Do not attempt to validate the value if we already have a valid value
			//	or if there is no valid input.
			if (this.selectedValue == null && this.textBox.Text.Length > 0)
			{
				//	Fill the list of possible matches if it is empty.
				if (this.dataSource.Matches == null)
				{
					// must not re-throw in this case since it's a validation event
					// do not let errors be triggered in UI thread except when we show the form
					try
					{
						this.dataSource.FillMatches(this.textBox.Text, KeywordSearchType.All);
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						return;
					}
				}
				//	If there are any matches, and we stumbled here without making a selection,
				//	do the following.
				if (this.dataSource.Matches.Count > 0)
				{
					//	If the text value entered in the status bar does not exactly
					//	match any records returned, try to find the value locally.
					if (this.textBox.ExactMatches.Count == 0)
					{
						//	If there is only one match, then set the value to the single
						//	match found.  This will account for forgiving input such as
						//	case-sensitivity, or only part of the name entered.
						if (this.dataSource.Matches.Count == 1)
						{
							//	Set the display name to the value of the exact match.
							//	Set the selected value to the value of the exact match.
							foreach (object match in this.dataSource.Matches)
							{
								PropertyDescriptorCollection descriptors =
									TypeDescriptor.GetProperties(match);
								PropertyDescriptor displayDescriptor =
									descriptors.Find(this.displayMember, true);
								string tempDisplayName = (string)displayDescriptor.GetValue(match);
								// With no exact match, a single candidate is accepted only if its
								// display name starts with the typed text, ignoring case; for
								// example "smi" resolves to "Smith". The display member must be a
								// string property.
								if (tempDisplayName.StartsWith(this.textBox.Text,
									StringComparison.CurrentCultureIgnoreCase))
								{
									// The text must be set before the value, because TextChanged
									// clears selectedValue; the reverse order would wipe the value
									// just found.
									this.textBox.Text = tempDisplayName;
									PropertyDescriptor valueDescriptor =
										descriptors.Find(this.valueMember, true);
									this.selectedValue = valueDescriptor.GetValue(match);
									this.OnSelectedValueChanged(EventArgs.Empty);
									this.Font = new Font(this.Font, FontStyle.Underline);
									this.ForeColor = SystemColors.ControlText;
									break;
								}
							}
						}
						else if (this.dataSource.Matches.Count > 1)
						{
							//	If there is more than one match, then display a warning that
							//	informs the user that select one of the matching records.
							this.ShowLookupForm(true);
						}
					}
						//	Otherwise, if there is one exact match, then set the selected value
						//	text to that of the exact match.
					else if (this.textBox.ExactMatches.Count == 1)
					{
						//	Set the display name to the value of the exact match.
						//	Set the selected value to the value of the exact match.
						object match = this.textBox.ExactMatches[0];
						Type type = match.GetType();
						PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(type);
						PropertyDescriptor valueDescriptor = descriptors.Find(this.valueMember, true);
						this.selectedValue = valueDescriptor.GetValue(match);
						this.OnSelectedValueChanged(EventArgs.Empty);
					}
						//	Otherwise, if there is more than one exact match, then display
						//	a warning that informs the user that there is more than one
						//	possible exact match, and allow them to select the appropriate
						//	record in question.
					else if (this.textBox.ExactMatches.Count > 1)
						this.ShowLookupForm(true);
				}
			}
		}

		#endregion //Internal Methods

		#region Private Methods

		private void ShowLookupForm(bool showDisambiguationWarning)
		{
			LookupForm frmLookup = new LookupForm();
			// Zero or less keeps the dialog's own width.
			if (this.lookupFormWidth > 0)
				frmLookup.Width = this.lookupFormWidth;
			if (this.columns.Count > 0)
				frmLookup.Columns.AddRange(this.columns.Clone());
			frmLookup.ShowDisambiguationWarning = showDisambiguationWarning;
			frmLookup.RecordType = this.recordType;
			frmLookup.DisplayMember = this.displayMember;
			frmLookup.ValueMember = this.valueMember;
			frmLookup.DataSource = this.dataSource;
			string userQuery;
			if (this.textBox.Text.Length > 0)
			{
				//	If something is selected, then we can     
				//	assume the text has been replaced.      
				if (this.textBox.SelectionLength == 0 || this.textBox.SelectionStart == 0)
					userQuery = this.textBox.Text;
				else
					//	If text is selected and we have a selection start not at the
					//	beginning of the text, then we can assume that we need to replace the
					//	selected text.
					userQuery = this.textBox.Text.Substring(0, this.textBox.SelectionStart);
				frmLookup.SearchQuery = userQuery;
			}

			DialogResult result = frmLookup.ShowDialog();
			if (result == DialogResult.OK)
			{
				if (frmLookup.SelectedValue != this.selectedValue)
				{
					// Text goes first for the same reason as in SetSelectedValue: the TextChanged
					// handler would otherwise clear the value set on the next line.
					this.textBox.Text = frmLookup.SelectedDisplayName;
					this.selectedValue = frmLookup.SelectedValue;
					this.textBox.Font = new Font(this.textBox.Font, FontStyle.Underline);
					this.textBox.ForeColor = SystemColors.ControlText;
					this.OnSelectedValueChanged(EventArgs.Empty);
					// Revalidates so that Validating handlers and bindings see the value picked in
					// the dialog.
					this.ValidateChildren();
				}
				// With the warning, the dialog was opened during validation, so focus is only
				// returned when the user opened it from the button or menu.
				if (!showDisambiguationWarning)
					this.textBox.Focus();
			}
		}

		#endregion //Private Methods

		#region Public Methods

		public void SelectAll()
		{
			this.textBox.SelectAll();
		}

		#endregion //Public Methods

		#region Event Invocators

		protected virtual void OnSelectedValueChanged(EventArgs e)
		{
			//changes to the underlying value of the grid editing
			//control must be signaled with this method.
			this.valueChanged = true;
			// Null when the control is not hosted as a grid editor.
			if (this.editingControlDataGridView != null)
			{
				this.editingControlDataGridView.NotifyCurrentCellDirty(true);
			}
			if (this.selectedValueChanged != null)
				this.selectedValueChanged(this, e);
		}

		public event EventHandler SelectedValueChanged
		{
			add
			{
				this.selectedValueChanged += value;
			}
			remove
			{
				this.selectedValueChanged -= value;
			}
		}

		protected virtual void OnNewRecord(EventArgs e)
		{
			if (this.newRecord != null)
				this.newRecord(this, e);
		}

		public event EventHandler NewRecord
		{
			add
			{
				this.newRecord += value;
			}
			remove
			{
				this.newRecord -= value;
			}
		}

		protected virtual void OnShowDetails(EventArgs e)
		{
			if (this.showDetails != null)
				this.showDetails(this, e);
		}

		public event EventHandler ShowDetails
		{
			add
			{
				this.showDetails += value;
			}
			remove
			{
				this.showDetails -= value;
			}
		}

		protected virtual void OnShowAllRecords(EventArgs e)
		{
			if (this.showAllRecords != null)
				this.showAllRecords(this, e);
		}

		public event EventHandler ShowAllRecords
		{
			add
			{
				this.showAllRecords += value;
			}
			remove
			{
				this.showAllRecords -= value;
			}
		}

		#endregion // Event Invocators

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
		private LookupTextBox textBox;
		private System.Windows.Forms.Button lookupButton;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem allMenuItem;
		private System.Windows.Forms.MenuItem newMenuItem;
		private System.Windows.Forms.MenuItem detailsMenuItem;
		private System.Windows.Forms.MenuItem lookupMenuItem;


		#endregion // Component Designer generated code
		#region Control Event Handlers

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.textBox = new LookupTextBox();
			this.lookupButton = new System.Windows.Forms.Button();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.lookupMenuItem = new System.Windows.Forms.MenuItem();
			this.newMenuItem = new System.Windows.Forms.MenuItem();
			this.allMenuItem = new System.Windows.Forms.MenuItem();
			this.detailsMenuItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(208, 20);
			this.textBox.TabIndex = 0;
			this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBox.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Validating);
			// 
			// lookupButton
			// 
			this.lookupButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.lookupButton.Location = new System.Drawing.Point(216, 0);
			this.lookupButton.Name = "lookupButton";
			this.lookupButton.Size = new System.Drawing.Size(32, 23);
			this.lookupButton.TabIndex = 1;
			this.lookupButton.TabStop = false;
			this.lookupButton.Text = "...";
			this.lookupButton.UseVisualStyleBackColor = true;
			this.lookupButton.Click += new System.EventHandler(this.lookupButton_Click);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.lookupMenuItem,
            this.newMenuItem,
            this.allMenuItem,
            this.detailsMenuItem});
			// 
			// lookupMenuItem
			// 
			this.lookupMenuItem.Index = 0;
			this.lookupMenuItem.Text = "Lookup {0}...";
			this.lookupMenuItem.Click += new System.EventHandler(this.lookupMenuItem_Click);
			// 
			// newMenuItem
			// 
			this.newMenuItem.Index = 1;
			this.newMenuItem.Text = "New {0}...";
			this.newMenuItem.Click += new System.EventHandler(this.newMenuItem_Click);
			// 
			// allMenuItem
			// 
			this.allMenuItem.Index = 2;
			this.allMenuItem.Text = "All {0}";
			this.allMenuItem.Click += new System.EventHandler(this.allMenuItem_Click);
			// 
			// detailsMenuItem
			// 
			this.detailsMenuItem.Enabled = false;
			this.detailsMenuItem.Index = 3;
			this.detailsMenuItem.Text = "Details";
			this.detailsMenuItem.Click += new System.EventHandler(this.detailsMenuItem_Click);
			// 
			// LookupUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lookupButton);
			this.Controls.Add(this.textBox);
			this.Name = "LookupUserControl";
			this.Size = new System.Drawing.Size(248, 23);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void lookupButton_Click(object sender, System.EventArgs e)
		{
			if (this.showContextMenu)
			{
				//	Only enable the detail menu item if there is
				//	a current selected value, or the item has corresponding
				//	data available.
				if (this.textBox.Text.Length > 0 && (this.selectedValue != null || (this.dataSource.Matches != null
					&& this.dataSource.Matches.Count > 0)))
					this.detailsMenuItem.Enabled = true;
				else
					this.detailsMenuItem.Enabled = false;

				// Opens the menu just below the button.
				this.contextMenu.Show(lookupButton, new Point(0, lookupButton.Height));
			}
			else
				this.ShowLookupForm(false);
		}

		private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Resolves the value first, so the control's own Validating handlers see the result.
			this.SetSelectedValue();
			this.OnValidating(e);
		}

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			// Any user edit drops the resolved value, so the text has to be resolved again on
			// validation.
			if (!this.isSettingInitialValue && this.selectedValue != null)
			{
				this.selectedValue = null;
				this.OnSelectedValueChanged(EventArgs.Empty);
			}
		}

		private void newMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnNewRecord(EventArgs.Empty);
		}

		private void allMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnShowAllRecords(EventArgs.Empty);
		}

		private void detailsMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnShowDetails(EventArgs.Empty);
		}

		private void lookupMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ShowLookupForm(false);
		}

		protected override void SetBoundsCore(int x, int y, int width, int height,
			BoundsSpecified specified)
		{
			// Height is always fixed.
			base.SetBoundsCore(x, y, width, 23, specified);
		}
		#endregion // Control Event Handlers

		#region IDataGridViewEditingControl Members

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			
		}

		private DataGridView editingControlDataGridView;

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public DataGridView EditingControlDataGridView
		{
			get { return this.editingControlDataGridView; }
			set
			{
				if (this.editingControlDataGridView != value)
				{
					this.editingControlDataGridView = value;
					// Inside a grid the button is shortened to 21; it is not set back when the
					// control is detached.
					if (value != null)
						this.lookupButton.Height = 21;
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public object EditingControlFormattedValue
		{
			get
			{
				return this.GetEditingControlFormattedValue(
					DataGridViewDataErrorContexts.Formatting);
			}
			set
			{
				// Only strings are accepted, and any other non-null value fails the cast. The flag
				// keeps the current selectedValue while the text is replaced.
				if (this.textBox.Text != (string)value)
				{
					this.isSettingInitialValue = true;
					this.textBox.Text = (string)value;
					this.isSettingInitialValue = false;
				}
			}
		}

		private int editingControlRowIndex;

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public int EditingControlRowIndex
		{
			get { return this.editingControlRowIndex; }
			set { this.editingControlRowIndex = value; }
		}

		private bool valueChanged;

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool EditingControlValueChanged
		{
			get { return this.valueChanged; }
			set { this.valueChanged = value; }
		}

		public virtual bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
		{
			// Claims every key, so the grid does not use arrows, Enter or Tab for navigation while
			// this editor is active.
			return true;
		}

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public Cursor EditingPanelCursor
		{
			get { return this.Cursor; }
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			// The grid's formatted value is the display text, not SelectedValue.
			return this.Text;
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
			//	Placeholder because there is no way to prepare this control
			//	for editing.
		}

		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool RepositionEditingControlOnValueChange
		{
			get { return false; }
		}

		#endregion
	}
}
