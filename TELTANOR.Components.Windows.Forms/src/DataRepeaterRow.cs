using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using TELTANOR.Components.Windows.Forms.Properties;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    /// Represents a data-bound row in the <see cref="DataRepeater"/> control.
    /// </summary>
    [ProvideProperty("MappingName", typeof(Control))]
    public class DataRepeaterRow : UserControl, IExtenderProvider
    {
        #region Fields
        /// <summary>
        /// Designer container.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Point image for the delete button.
        /// </summary>
        private System.Windows.Forms.Button deleteButton;

        /// <summary>
        /// Collection of control to data member mappings.
        /// </summary>
        private Dictionary<Control, string> mappingNames = new Dictionary<Control, string>();

        /// <summary>
        /// True if the user has began editing this row; otherwise false.
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// True if PropertyManager.EndCurrentEdit() is being called.
        /// </summary>
        private bool isInEdit;

        /// <summary>
        /// True if CreateNextRow() has been called.
        /// </summary>
        private bool hasCreatedNextRow;

        /// <summary>
        /// True if this row is to create a new record when edited.
        /// </summary>
        private bool isNew;

        /// <summary>
        /// True if this row has a binding error after an unsuccessful commit operation.
        /// </summary>
        private bool isError;

        /// <summary>
        /// Prevents control value changes from raising the OnRowParseBinding event.
        /// </summary>
        private bool cancelEditHandler = true;

        /// <summary>
        /// True if the cursor is over the point image.
        /// </summary>
        private bool isMouseOver;

        /// <summary>
        /// True if the left mouse button is depressed over the point image.
        /// </summary>
        private bool isMouseDown;

        /// <summary>
        /// Index into the data-bound list.
        /// </summary>
        private int index = -1;

        /// <summary>
        /// True if row should be resized to match DataRepeater control.
        /// </summary>
        private bool autoSize;

        /// <summary>
        /// Handle of theme object.
        /// </summary>
        private IntPtr hTheme;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRepeaterRow"/> class.
        /// </summary>
        public DataRepeaterRow()
        {
            InitializeComponent();
        }

        #region Public Events
        /// <summary>
        /// Event raised when a value has been bound and formatted.
        /// </summary>
        [Category("Data")]
        [Description("Event fired when a property of a control is bound to a data value.")]
        public event EventHandler<RowBindingEventArgs> RowFormatBinding;

        /// <summary>
        /// Raises the <see cref="RowFormatBinding"/> event.
        /// </summary>
        /// <param name="e">A <see cref="RowBindingEventArgs"/> containing the data member and bound value.</param>
        protected void OnRowFormatBinding(RowBindingEventArgs e)
        {
            if (RowFormatBinding != null)
                RowFormatBinding(this, e);
        }

        /// <summary>
        /// Event raised when the user has modified a value so it can be parsed before committing.
        /// </summary>
        [Category("Data")]
        [Description("Event fired when the value of a data-bound control changes.")]
        public event EventHandler<RowBindingEventArgs> RowParseBinding;

        /// <summary>
        /// Raises the <see cref="RowParseBinding"/> event.
        /// </summary>
        /// <param name="e">A <see cref="RowBindingEventArgs"/> containing the data member and bound value.</param>
        protected void OnRowParseBinding(RowBindingEventArgs e)
        {
            if (RowParseBinding != null)
                RowParseBinding(this, e);
        }

        /// <summary>
        /// Event raised when a new record is created and its default values need to be set.
        /// </summary>
        private event EventHandler defaultValuesNeeded;

        /// <summary>
        /// Occurs when a new record is created and its default values need to be set.
        /// </summary>
        public event EventHandler DefaultValuesNeeded
        {
            add { defaultValuesNeeded += value; }
            remove { defaultValuesNeeded -= value; }
        }

        /// <summary>
        /// Raises the <see cref="DefaultValuesNeeded"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> containing event data.</param>
        protected void OnDefaultValuesNeeded(EventArgs e)
        {
            if (defaultValuesNeeded != null)
                defaultValuesNeeded(this, e);
        }
        #endregion

        #region Protected / Internal Members
        /// <summary>
        /// Gets or sets whether this row represents a new item.
        /// </summary>
        public bool IsNew { get { return isNew; } internal set { isNew = value; } }

        /// <summary>
        /// Gets or sets whether the <see cref="RowParseBinding"/> event is canceled.
        /// </summary>
        [Browsable(false)]
        protected internal bool CancelEditHandler
        {
            get { return cancelEditHandler; }
            set { cancelEditHandler = value; }
        }

        /// <summary>
        /// Gets whether the parent control is in design mode.
        /// </summary>
        [Browsable(false)]
        protected new bool DesignMode
        {
            get
            {
                DataRepeater dataRepeater = Parent as DataRepeater;
                if (dataRepeater != null)
                    return dataRepeater.IsInDesignMode;
                else
                    return base.DesignMode;
            }
        }
        #endregion

        #region DataRepeaterRow Members
        /// <summary>
        /// Gets or sets whether the control is automatically resized to fill the DataRepeater.
        /// </summary>
        /// <returns>True if the control should be automatically sized; otherwise false.</returns>
        [Category("Behavior")]
        [Description("Indicates whether the control is automatically resized to fill the DataRepeater.")]
        [DefaultValue(false)]
        public override bool AutoSize
        {
            get { return autoSize; }
            set { autoSize = value; }
        }

        /// <summary>
        /// Gets the <see cref="BindingSource"/> item that is bound to this row.
        /// </summary>
        [Browsable(false)]
        public object DataItem
        {
            get
            {
                if (DesignMode)
                    return null;

                DataRepeater dataRepeater = Parent as DataRepeater;
                if (dataRepeater == null)
                    return null;

                // The list manager comes from the repeater's BindingContext for its DataSource and
                // DataMember. Every row shares it, so position and edits are shared too.
                CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];
                if (listManager == null)
                    return null;

                // An index outside the list range, including the starting value of -1, gives a
                // null DataItem.
                if (index > -1 && index < listManager.Count)
                    return listManager.List[index];

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the index of the row.
        /// </summary>
        [Browsable(false)]
        public int Index
        {
            get { return index; }
            internal set { index = value; }
        }

        /// <summary>
        /// Indicates whether the delete button is visible.
        /// </summary>
        [Category("Appearance")]
        [Description("Indicates whether the delete button is visible.")]
        [DefaultValue(true)]
        public bool ShowDeleteButton
        {
            get { return deleteButton.Visible; }
            set { deleteButton.Visible = value; }
        }

        /// <summary>
        /// Gets the biding index for the specified control.
        /// </summary>
        /// <param name="control">The control whose mapping name is to be returned.</param>
        /// <returns>A <see cref="string"/> for the mapping name associated with the 
        /// specified control, or a <see langword="null"/> reference if it is not found.</returns>
        [Category("Data")]
        [Description("Determines the data field mapping name for the control.")]
        [DefaultValue(null)]
        public string GetMappingName(Control control)
        {
            if (mappingNames.ContainsKey(control))
                return mappingNames[control];
            return null;
        }

        /// <summary>
        /// Sets the binding index for the specified control.
        /// </summary>
        /// <param name="control">The control whose mapping name is to be sent.</param>
        /// <param name="mappingName">The string to set as the mapping name for the 
        /// specified control.</param>
        public void SetMappingName(Control control, string mappingName)
        {
            bool exists = mappingNames.ContainsKey(control);

            if (exists)
                mappingNames.Remove(control);

            // A null or empty name removes the mapping and its handlers. A new non-empty name adds
            // handlers only once per control.
            if (!string.IsNullOrEmpty(mappingName))
            {
                mappingNames.Add(control, mappingName);

                if (!exists)
                    AddEventHandlers(control);
            }
            else
            {
                if (exists)
                    RemoveEventHandlers(control);
            }
        }

        /// <summary>
        /// Databinds the row to the data item.
        /// </summary>
        public void DataBind()
        {
            DataRepeater dataRepeater = Parent as DataRepeater;

            if (DataItem != null && dataRepeater != null)
            {
                CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];

                object item = listManager.List[index];

                INotifyPropertyChanged notifyPropertyChanged = item as INotifyPropertyChanged;
                if (notifyPropertyChanged != null)
                    notifyPropertyChanged.PropertyChanged += notifyPropertyChanged_PropertyChanged;

                // Setting control values raises their change events. While the flag is true,
                // HandleValueChanged ignores those events, so binding neither starts an edit nor
                // adds a new row.
                cancelEditHandler = true;

                string mappingName;
                PropertyDescriptor property;
                foreach (Control control in Controls)
                {
                    if (mappingNames.ContainsKey(control))
                    {
                        mappingName = mappingNames[control];
                        if (mappingName.Length > 0)
                        {
                            property = DataBindingHelpers.GetItemPropertyDescriptor(item, mappingName, listManager);
                            // The value is read from DataItem, which is looked up again by index.
                            // It can differ from item if the list changed.
                            object value = property.GetValue(DataItem);

                            var rowArgs = new RowBindingEventArgs();
                            rowArgs.DataMember = mappingName;
                            rowArgs.Value = value;

                            OnRowFormatBinding(rowArgs);

                            SetControlValue(control, rowArgs.Value);
                        }
                    }
                }
                // Items without INotifyPropertyChanged get per-property value-changed callbacks.
                // The dictionary makes sure each member gets only one callback even when several
                // controls map to it.
                if (notifyPropertyChanged == null)
                {
                    var events = new Dictionary<string, string>();
                    foreach (var memberName in mappingNames.Values)
                    {
                        if (!events.ContainsKey(memberName))
                        {
                            events.Add(memberName, null);
                            property = DataBindingHelpers.GetItemPropertyDescriptor(item, memberName, listManager);
                            if (property.SupportsChangeEvents)
                            {
                                var data = new PropertyChangedEventData(property, this);

                                property.AddValueChanged(DataItem, data.dataItem_PropertyChanged);
                            }
                        }
                    }
                }

                // From here on, changes the user makes to the controls count as edits.
                cancelEditHandler = false;
            }
        }

        void notifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataRepeater dataRepeater = Parent as DataRepeater;

            if (dataRepeater != null)
            {
                CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];
                object item = listManager.List[index];

                PropertyDescriptor property = DataBindingHelpers.GetItemPropertyDescriptor(item, e.PropertyName, listManager);

                HandlePropertyChanged(property);
            }
        }

        /// <summary>
        /// Copies one property's current value into every control mapped to that member. The flag
        /// stops those updates from counting as user edits.
        /// </summary>
        void HandlePropertyChanged(PropertyDescriptor property)
        {
            cancelEditHandler = true;

            var rowArgs = new RowBindingEventArgs();
            rowArgs.DataMember = property.Name;
            rowArgs.Value = property.GetValue(DataItem);

            OnRowFormatBinding(rowArgs);

            foreach (Control control in mappingNames.Keys)
            {
                // Several controls can map to the same member, so every one that matches is
                // updated.
                string mappingName = mappingNames[control];

                if (mappingName == property.Name)
                    SetControlValue(control, rowArgs.Value);
            }

            cancelEditHandler = false;
        }
        #endregion

        #region Edit
        /// <summary>
        /// Enters (begins) edit mode for the row.
        /// </summary>
        protected virtual void Edit()
        {
            if (!isEditing)
            {
                isEditing = true;

                if (Parent != null && Parent is DataRepeater)
                {
                    DataRepeater dataGrid = (DataRepeater)Parent;
                    dataGrid.InvalidateEditStatus();
                }
            }
        }

        /// <summary>
        /// Commits edits for the row.
        /// </summary>
        /// <param name="invalidateEditStatus">
        /// True to invalidate the edit status on the row; otherwise false.
        /// </param>
        protected virtual void Commit(bool invalidateEditStatus)
        {
            DataRepeater dataRepeater = Parent as DataRepeater;

            if (isEditing && dataRepeater != null)
            {
                CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];

                // The flag stays set until the end of the commit, so currency changes raised by
                // EndCurrentEdit or CancelCurrentEdit do not feed back into the repeater.
                dataRepeater.CancelItemChanged = true;

                // The whole list is checked, not just this row's item, so an error on any item
                // blocks the commit.
                string errorMessage = GetFirstRowError(listManager);
                if (errorMessage != null)
                {
                    HandleCommitError(errorMessage, listManager);
                }
                else
                {
                    // cache value in case of rollback
                    bool oldIsEditing = isEditing;
                    bool oldIsNew = isNew;
                    bool oldIsError = isError;
                    bool oldIsInEdit = isInEdit;

                    // The flags are cleared before EndCurrentEdit because it can raise events that
                    // read them. If it throws, they are restored and the row stays in edit mode.
                    try
                    {
                        isEditing = false;
                        isNew = false;
                        isError = false;
                        isInEdit = false;
                        listManager.EndCurrentEdit();
                    }
                    catch (Exception ex)
                    {
                        // rollback status
                        isEditing = oldIsEditing;
                        isNew = oldIsNew;
                        isError = oldIsError;
                        isInEdit = oldIsInEdit;

                        HandleCommitError(ex.Message, listManager);
                    }
                }

                if (invalidateEditStatus)
                    dataRepeater.InvalidateEditStatus();

                dataRepeater.CancelItemChanged = false;
            }
        }

        /// <summary>
        /// Handles errors that block a commit operation.
        /// </summary>
        /// <param name="errorMessage">A string that specifies the error message.</param>
        /// <param name="listManager">The associated <see cref="CurrencyManager"/></param>
        void HandleCommitError(string errorMessage, CurrencyManager listManager)
        {
            // Yes keeps the row in error state so the user can correct it. No throws the pending
            // edit away, and a row that was never committed is removed.
            string message = errorMessage + "\r\nDo you want to correct the value(s)?";

            if (MessageBox.Show(message, "Commit Edit", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
            {
                // With isError set, OnEnter leaves the list position alone and OnPaint draws the
                // error icon.
                isError = true;
            }
            else
            {
                listManager.CancelCurrentEdit();

                if (isNew)
                    Delete();
                else
                    Abort();
            }
        }

        /// <summary>
        /// Sets the specified <see cref="Control"/> to the specified value.
        /// </summary>
        /// <param name="control">The <see cref="Control"/> to set the value on.</param>
        /// <param name="dataValue">The value for the control.</param>
        private static void SetControlValue(Control control, object dataValue)
        {
            if (control is CheckBox)
            {
                CheckBox checkBox = (CheckBox)control;
                if (dataValue is bool)
                    checkBox.Checked = (bool)dataValue;
            }
            else if (control is RadioButton)
            {
                RadioButton radioButton = (RadioButton)control;
                if (dataValue is bool)
                    radioButton.Checked = (bool)dataValue;
            }
            else if (control is ListControl)
            {
                ListControl listControl = (ListControl)control;
                // The value is passed through without a type check. The list control matches it
                // against its ValueMember.
                listControl.SelectedValue = dataValue;
            }
            else if (control is DateTimePicker)
            {
                DateTimePicker dateTimePicker = (DateTimePicker)control;
                if (dataValue is DateTime)
                    dateTimePicker.Value = (DateTime)dataValue;
            }
            else if (control is MonthCalendar)
            {
                MonthCalendar monthCalendar = (MonthCalendar)control;
                if (dataValue is DateTime)
                {
                    monthCalendar.SelectionStart = (DateTime)dataValue;
                    monthCalendar.SelectionEnd = (DateTime)dataValue;
                }
            }
            else if (control is NumericUpDown)
            {
                NumericUpDown numericUpDown = (NumericUpDown)control;
                // Convert.ToDecimal turns null into zero. A value outside the control's Minimum
                // and Maximum makes the Value setter throw.
                decimal value = Convert.ToDecimal(dataValue);
                numericUpDown.Value = value;
            }
            else
            {
                // A null dataValue is shown as an empty string.
                control.Text = dataValue == null ? string.Empty : dataValue.ToString();
            }
        }

        /// <summary>
        /// Gets the value of the specified control.
        /// </summary>
        /// <param name="control">The <see cref="Control"/> to get the value from.</param>
        /// <returns>The value of the control.</returns>
        private static object GetControlValue(Control control)
        {
            if (control is CheckBox)
            {
                CheckBox checkBox = (CheckBox)control;
                return checkBox.Checked;
            }
            if (control is RadioButton)
            {
                RadioButton radioButton = (RadioButton)control;
                return radioButton.Checked;
            }
            if (control is ListControl)
            {
                ListControl listControl = (ListControl)control;
                return listControl.SelectedValue;
            }
            if (control is DateTimePicker)
            {
                DateTimePicker dateTimePicker = (DateTimePicker)control;
                return dateTimePicker.Value;
            }
            if (control is MonthCalendar)
            {
                MonthCalendar monthCalendar = (MonthCalendar)control;
                return monthCalendar.SelectionStart;
            }
            if (control is NumericUpDown)
            {
                NumericUpDown numericUpDown = (NumericUpDown)control;
                return numericUpDown.Value;
            }
            return control.Text;
        }

        /// <summary>
        /// Aborts (cancels) editing of a row.
        /// </summary>
        protected virtual void Abort()
        {
            if (isEditing)
            {
                DataRepeater dataRepeater = Parent as DataRepeater;
                if (dataRepeater != null)
                {
                    isEditing = false;
                    // The flag stays set while the controls are reset from the data item, so
                    // resetting them does not start a new edit.
                    cancelEditHandler = true;

                    dataRepeater.CancelItemChanged = true;

                    CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];
                    listManager.CancelCurrentEdit();

                    // A new row has no committed record. Abort removes the row instead of
                    // restoring its values.
                    if (isNew)
                    {
                        Delete();
                    }
                    else
                    {
                        string mappingName;
                        foreach (Control control in mappingNames.Keys)
                        {
                            mappingName = mappingNames[control];

                            object value = DataBindingHelpers.GetItemPropertyValue(DataItem, mappingName, listManager);

                            var rowArgs = new RowBindingEventArgs();
                            rowArgs.DataMember = mappingName;
                            rowArgs.Value = value;

                            OnRowFormatBinding(rowArgs);

                            SetControlValue(control, rowArgs.Value);
                        }

                        dataRepeater.InvalidateEditStatus();
                    }

                    cancelEditHandler = false;

                    dataRepeater.CancelItemChanged = false;
                }
            }
        }

        /// <summary>
        /// Deletes the record associated with this row.
        /// </summary>
        protected virtual void Delete()
        {
            // Aborting a new row would call Delete again through Abort, so new rows are never
            // aborted here.
            if (isEditing && !isNew) // don't abort a new row
                Abort();

            DataRepeater dataRepeater = Parent as DataRepeater;
            if (dataRepeater != null)
            {
                dataRepeater.CancelItemChanged = true;

                CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];

                // A new row has no entry in the list, so only the row control is removed.
                if (!isNew)
                    listManager.List.RemoveAt(index);

                // remove row from collection
                dataRepeater.SuspendLayout();
                dataRepeater.Controls.Remove(this);

                // shift rows below deleted row up
                for (int i = index; i < dataRepeater.Controls.Count; i++)
                {
                    Control control = dataRepeater.Controls[i];
                    control.Location = new Point(control.Location.X, control.Location.Y - Height);
                    DataRepeaterRow row = control as DataRepeaterRow;
                    if (row != null)
                    {
                        row.index = i;

                        dataRepeater.Controls.SetChildIndex(row, i);
                    }
                }

                // always shift focus strongly to next row (or up)
                if (dataRepeater.Controls.Count > index)
                {
                    DataRepeaterRow row = dataRepeater.Controls[index] as DataRepeaterRow;
                    if (row != null)
                        row.deleteButton.Focus();
                }

                dataRepeater.CancelItemChanged = false;

                dataRepeater.ResumeLayout(true);

                // column header's edit status needs to be invalidated
                dataRepeater.InvalidateEditStatus();
            }
        }

        /// <summary>
        /// Query rows in the specified list for data errors.
        /// </summary>
        /// <param name="listManager">A <see cref="CurrencyManager"/> containing the list to query.</param>
        private static string GetFirstRowError(CurrencyManager listManager)
        {
            for (int i = 0; i < listManager.Count; i++)
            {
                object item = listManager.List[i];
                IDataErrorInfo dataErrorInfo = item as IDataErrorInfo;
                if (dataErrorInfo != null)
                {
                    string errorText = dataErrorInfo.Error;
                    if (!string.IsNullOrEmpty(errorText))
                        return errorText;
                }
            }
            return null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Adds event handlers to the specified control based on its type.
        /// </summary>
        /// <param name="control">The control to add event handlers to.</param>
        private void AddEventHandlers(Control control)
        {
            if (control != null)
            {
                if (control is CheckBox)
                {
                    CheckBox checkBox = (CheckBox)control;
                    checkBox.CheckStateChanged += checkBox_CheckStateChanged;
                }
                else
                {
                    // all other controls handled by control_Validating
                    control.Validating += control_Validating;

                    if (control is RadioButton)
                    {
                        RadioButton radioButton = (RadioButton)control;
                        radioButton.CheckedChanged += radioButton_CheckedChanged;
                    }
                    else if (control is ListControl)
                    {
                        ListControl listControl = (ListControl)control;
                        listControl.SelectedValueChanged += listControl_SelectedValueChanged;
                    }
                    else if (control is DateTimePicker)
                    {
                        DateTimePicker dateTimePicker = (DateTimePicker)control;
                        dateTimePicker.ValueChanged += dateTimePicker_ValueChanged;
                    }
                    else if (control is MonthCalendar)
                    {
                        MonthCalendar monthCalendar = (MonthCalendar)control;
                        monthCalendar.DateSelected += monthCalendar_DateSelected;
                        monthCalendar.DateChanged += monthCalendar_DateChanged;
                    }
                    else if (control is NumericUpDown)
                    {
                        NumericUpDown numericUpDown = (NumericUpDown)control;
                        numericUpDown.ValueChanged += numericUpDown_ValueChanged;
                    }
                    else
                    {
                        control.TextChanged += control_TextChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Removes event handlers from the specified control based on its type.
        /// </summary>
        /// <param name="control">The control to remove event handlers from.</param>
        private void RemoveEventHandlers(Control control)
        {
            if (control != null)
            {
                control.Validating -= control_Validating;
                if (control is CheckBox)
                {
                    CheckBox checkBox = (CheckBox)control;
                    checkBox.CheckStateChanged -= checkBox_CheckStateChanged;
                }
                else if (control is RadioButton)
                {
                    RadioButton radioButton = (RadioButton)control;
                    radioButton.CheckedChanged -= radioButton_CheckedChanged;
                }
                else if (control is ListControl)
                {
                    ListControl listControl = (ListControl)control;
                    listControl.SelectedValueChanged -= listControl_SelectedValueChanged;
                }
                else if (control is DateTimePicker)
                {
                    DateTimePicker dateTimePicker = (DateTimePicker)control;
                    dateTimePicker.ValueChanged -= dateTimePicker_ValueChanged;
                }
                else if (control is MonthCalendar)
                {
                    MonthCalendar monthCalendar = (MonthCalendar)control;
                    monthCalendar.DateSelected -= monthCalendar_DateSelected;
                    monthCalendar.DateChanged -= monthCalendar_DateChanged;
                }
                else if (control is NumericUpDown)
                {
                    NumericUpDown numericUpDown = (NumericUpDown)control;
                    numericUpDown.ValueChanged -= numericUpDown_ValueChanged;
                }
                else
                {
                    control.TextChanged -= control_TextChanged;
                }
            }
        }

        /// <summary>
        /// Handles most validating events to set the value of the specified 
        /// control in the underlying data source.
        /// </summary>
        /// <param name="control">The <see cref="Control"/> to set the value on.</param>
        private void HandleValidating(Control control)
        {
            if (isEditing)
            {
                DataRepeater dataRepeater = Parent as DataRepeater;
                // The repeater flag also blocks re-entry. A validating event raised while the
                // repeater is already handling a change does not write back to the source.
                if (dataRepeater != null && !dataRepeater.CancelItemChanged)
                {
                    dataRepeater.CancelItemChanged = true;

                    CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];

                    // The first edit on a row does the setup. A new row calls AddNew, hooks change
                    // notification and asks for default values. An existing item gets BeginEdit.
                    // Later edits in the same session skip this step.
                    if (!isInEdit)
                    {
                        isInEdit = true;

                        if (isNew)
                        {
                            // AddNew makes the added item Current. DataItem still looks it up by
                            // this row's index, which must match the item's position.
                            listManager.AddNew();

                            object item = listManager.Current;
                            INotifyPropertyChanged notifyPropertyChanged = item as INotifyPropertyChanged;
                            if (notifyPropertyChanged != null)
                                notifyPropertyChanged.PropertyChanged += notifyPropertyChanged_PropertyChanged;
                            else
                            {
                                var events = new Dictionary<string, string>();
                                foreach (var memberName in mappingNames.Values)
                                {
                                    if (!events.ContainsKey(memberName))
                                    {
                                        events.Add(memberName, null);
                                        var property = DataBindingHelpers.GetItemPropertyDescriptor(item, memberName, listManager);
                                        if (property.SupportsChangeEvents)
                                        {
                                            var data = new PropertyChangedEventData(property, this);

                                            property.AddValueChanged(DataItem, data.dataItem_PropertyChanged);
                                        }
                                    }
                                }
                            }

                            OnDefaultValuesNeeded(EventArgs.Empty);
                        }
                        else
                        {
                            IEditableObject editableItem = DataItem as IEditableObject;
                            if (editableItem != null)
                                editableItem.BeginEdit();
                        }
                    }

                    object dataValue = GetControlValue(control);

                    string mappingName = mappingNames[control];

                    var rowArgs = new RowBindingEventArgs();
                    rowArgs.DataMember = mappingName;
                    rowArgs.Value = dataValue;

                    // Handlers can replace the parsed value before it is written to the data item.
                    OnRowParseBinding(rowArgs);

                    DataBindingHelpers.SetItemProperty(DataItem, mappingName, rowArgs.Value, listManager);

                    dataRepeater.CancelItemChanged = false;
                }
            }
        }

        /// <summary>
        /// Handles more control-specific validating events to edit the row and possibly create the next row.
        /// </summary>
        private void HandleValueChanged()
        {
            // Any user change starts edit mode. The first change in the blank new row also creates
            // the next blank row below, and does so only once per row.
            if (!cancelEditHandler)
            {
                Edit();
                if (isNew && !hasCreatedNextRow)
                {
                    hasCreatedNextRow = true;

                    // add another new row
                    DataRepeater dataRepeater = (DataRepeater)Parent;

                    // need active control, for some reason the grid trashes it
                    Control activeControl = ActiveControl;

                    dataRepeater.SuspendLayout();

                    // remove footer
                    Control footer = dataRepeater.Controls[dataRepeater.Controls.Count - 1];

                    // must remove before creating row or row collapses into row below
                    dataRepeater.Controls.Remove(footer);

                    // Each new row is an instance of the repeater's template row type, so that
                    // type needs a public parameterless constructor.
                    DataRepeaterRow newRow = (DataRepeaterRow)Activator.CreateInstance(dataRepeater.TemplateRow);
                    newRow.isNew = true;

                    // The new row sits directly under this one and takes the next index, for
                    // example Y=96 and index 1 when this row is at Y=0 with index 0.
                    newRow.Location = new Point(0, Location.Y + Height);

                    newRow.index = index + 1;

                    // The width leaves room for the repeater's border and scroll bar: 21 pixels
                    // with a Fixed3D border, 19 otherwise.
                    if (newRow.AutoSize)
                    {
                        if (dataRepeater.BorderStyle == BorderStyle.Fixed3D)
                            newRow.Width = dataRepeater.Width - 21;
                        else
                            newRow.Width = dataRepeater.Width - 19;
                    }

                    Color backColor = newRow.BackColor;
                    newRow.SuspendLayout();

                    dataRepeater.Controls.Add(newRow);
                    dataRepeater.Controls.SetChildIndex(newRow, newRow.index);

                    // HACK: to prevent repaint it can't be enabled (so that repaint during resumelayout is avoided)
                    // so trash the back color that gets set somewhere in the form designer code
                    newRow.BackColor = backColor;
                    newRow.ResumeLayout();

                    // HACK: prevent infinite CreateNextRow() from dataBind events
                    newRow.cancelEditHandler = false;

                    // set and add footer
                    footer.Location = new Point(0, newRow.Location.Y + Height);

                    // The footer uses this row's height and width, so it assumes all rows share
                    // the template's size.
                    footer.Size = new Size(Width - 21, 15);
                    dataRepeater.Controls.Add(footer);
                    dataRepeater.Controls.SetChildIndex(footer, newRow.Index + 1);
                    dataRepeater.ResumeLayout(true);

                    // scroll to footer since it is top row visible in most cases
                    dataRepeater.ScrollControlIntoView(footer);

                    // set the active control
                    if (activeControl != null)
                        activeControl.Focus();
                }
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handles the <see cref="Control.Click"/> event of the delete button.
        /// </summary>
        /// <remarks>Abandons an edit if row has not been commited to database, otherwise deletes the row.</remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void deleteButton_Click(object sender, EventArgs e)
        {
            if (isNew)
                Abort();
            else
                Delete();
        }

        /// <summary>
        /// Handles the <see cref="Control.Validating"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void control_Validating(object sender, EventArgs e)
        {
            HandleValidating((Control)sender);
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckStateChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void checkBox_CheckStateChanged(object sender, EventArgs e)
        {
            // A check box has no Validating handler, so its value is written back straight after
            // the edit starts.
            HandleValueChanged();
            HandleValidating((Control)sender);
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="ListControl.SelectedValueChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void listControl_SelectedValueChanged(object sender, EventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="DateTimePicker.ValueChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void dateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="MonthCalendar.DateChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="DateRangeEventArgs"/> containing the event data.</param>
        void monthCalendar_DateChanged(object sender, DateRangeEventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="MonthCalendar.DateSelected"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="DateRangeEventArgs"/> containing the event data.</param>
        void monthCalendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="NumericUpDown.ValueChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void numericUpDown_ValueChanged(object sender, EventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="Control.TextChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        void control_TextChanged(object sender, EventArgs e)
        {
            HandleValueChanged();
        }

        /// <summary>
        /// Handles the <see cref="Control.Resize"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            Invalidate();
            base.OnResize(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> containing the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The first 35 pixels are the row header. A press there marks it for a commit on mouse
            // up and redraws the repeater's edit status.
            if (e.X >= 0 && e.X <= 35
                && e.Y >= 0 && e.Y <= Height)
            {
                isMouseDown = true;
                if (Parent != null)
                {
                    DataRepeater dataRepeater = (DataRepeater)Parent;
                    dataRepeater.InvalidateEditStatus();
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Raises the <see cref="UserControl.Load"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // DataItem is null until a repeater parent exists and the index is valid. Rows loaded
            // before that are bound later by DataBind.
            if (DataItem != null)
            {
                // DataItem is available on Rebind
                DataBind();
            }
        }

        /// <summary>
        /// Processes a dialog key.
        /// </summary>
        /// <param name="keyData">One of the <see cref="Keys"/> values that represents the key to process.</param>
        /// <returns>true if the key was processed by the control; otherwise, false.</returns>
        [UIPermission(SecurityAction.LinkDemand, Window = UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // escape key cancels; this runs before row validating
            if (isEditing && keyData == Keys.Escape)
            {
                Abort();
                return true;
            }
            // delete works only if a control doesn't have focus
            else if (keyData == Keys.Delete && !isEditing
                && deleteButton.Visible
                && !(ActiveControl is TextBoxBase)
                && !(ActiveControl is NumericUpDown) // numeric up down traps delete key, so prevent it from trying
                && !(ActiveControl is DateTimePicker)
                && !(ActiveControl is DomainUpDown))
            {
                ComboBox comboBox = (ActiveControl as ComboBox);
                if (comboBox == null || comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    Delete();
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Raises the <see cref="Control.Enter"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected override void OnEnter(EventArgs e)
        {
            // While the row has an error, the list position is left unchanged so the user can
            // correct the row.
            if (!isError) // don't change the selection so that user error can be corrected (e.g. using tab key)
            {
                DataRepeater dataRepeater = Parent as DataRepeater;
                if (dataRepeater != null && ContainsFocus)
                {
                    CurrencyManager listManager = (CurrencyManager)dataRepeater.BindingContext[dataRepeater.DataSource, dataRepeater.DataMember];
                    // New rows are not in the list yet, so they never set the position.
                    if (!isNew && listManager.Count > 0)
                    {
                        // Moving the position programmatically must not trigger the repeater's
                        // item-changed handling.
                        dataRepeater.CancelItemChanged = true;
                        listManager.Position = index;
                        dataRepeater.CancelItemChanged = false;
                    }
                }
            }
            base.OnEnter(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.Validating"/> event.
        /// </summary>
        /// <param name="e">A <see cref="CancelEventArgs"/> containing the event data.</param>
        protected override void OnValidating(CancelEventArgs e)
        {
            // Leaving the row commits it. If the commit fails and the user chooses to correct it,
            // focus goes to the delete button.
            if (isEditing)
                Commit(true);

            if (isError && !ContainsFocus)
                deleteButton.Focus(); // next editable control, commit error will be displayed

            base.OnValidating(e);
        }

        /// <summary>
        /// Simulates a button on mouse over.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> containing the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.X >= 0 && e.X <= 35
                && e.Y >= 0 && e.Y <= Height)
            {
                if (!isMouseOver)
                {
                    isMouseOver = true;
                    Invalidate(new Rectangle(0, 0, 35, Height));
                }
            }
            else
            {
                if (isMouseOver)
                {
                    isMouseOver = false;
                    Invalidate(new Rectangle(0, 0, 35, Height));
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.Click"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected override void OnClick(EventArgs e)
        {
            deleteButton.Focus(); // prevents incorrect scrolling if using Tab key to navigate rows
            base.OnClick(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> containing the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A commit happens only when the button is pressed and released inside the header
            // area.
            if (isMouseDown)
            {
                isMouseDown = false;
                if (e.X >= 0 && e.X <= 35
                    && e.Y >= 0 && e.Y <= Height)
                {
                    Commit(false);
                }
                Invalidate(new Rectangle(0, 0, 35, Height));
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseLeave"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (isMouseOver)
            {
                isMouseOver = false;
                isMouseDown = false;
                Invalidate(new Rectangle(0, 0, 35, Height));
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The theme handle is opened on first paint and reused after that. It is closed only
            // in Dispose.
            if (ThemeHelpers.IsCompatibleOS()
                && ThemeHelpers.IsApplicationThemed()
                && hTheme == IntPtr.Zero)
            {
                HandleRef hWnd = new HandleRef(this, Handle);

                hTheme = NativeMethods.OpenThemeData(hWnd, "Header");
            }

            if (hTheme == IntPtr.Zero)
            {
                ControlPaint.DrawBorder3D(e.Graphics, 0, 0, 35, Height, Border3DStyle.RaisedInner);
                ControlPaint.DrawBorder3D(e.Graphics, 35, 0, Width - 35, Height, Border3DStyle.RaisedInner);
            }
            else
            {
                // Themed header drawing happens only with the default back color. Otherwise the
                // themed branch draws no header background at all.
                if (this.BackColor == SystemColors.Control)
                {
                    // The HDC is taken for the native calls and must be released before Graphics
                    // is used again for the icons below.
                    IntPtr hDC = e.Graphics.GetHdc();

                    RECT rect1 = new RECT(0, 0, 35, ClientRectangle.Height);
                    RECT rect2 = new RECT(35, 0, ClientRectangle.Width, ClientRectangle.Height);

                    int state;
                    if (isMouseDown && isMouseOver)
                        state = NativeMethods.HIS_PRESSED;
                    else if (isMouseOver)
                        state = NativeMethods.HIS_HOT;
                    else
                        state = NativeMethods.HIS_NORMAL;

                    HandleRef themeHandle = new HandleRef(this, this.hTheme);
                    HandleRef hDC2 = new HandleRef(e.Graphics, hDC);

                    NativeMethods.DrawThemeBackground(themeHandle, hDC2,
                        NativeMethods.HP_HEADERITEM, state, ref rect1, ref rect1);

                    NativeMethods.DrawThemeBackground(themeHandle, hDC2,
                        2, NativeMethods.HIS_NORMAL, ref rect2, ref rect2);

                    e.Graphics.ReleaseHdc(hDC);
                }
            }
            // base.DesignMode is used here instead of the property that asks the parent repeater.
            if (!base.DesignMode)
            {
                Bitmap image = null;
                // Icon priority, from highest to lowest: error, pencil for editing, arrow for the
                // current or active row, star for a new row.
                if (isError)
                {
                    image = ResourceCache.DataGridRowError;
                }
                else if (isEditing)
                {
                    image = ResourceCache.DataGridRowPencil;
                }
                else
                {
                    if (ParentForm != null && ParentForm.ActiveControl == this)
                    {
                        image = ResourceCache.DataGridRowRight;
                    }
                    else if (Parent != null && Parent is DataRepeater)
                    {
                        DataRepeater repeater = (DataRepeater)Parent;
                        if (repeater.DataSource != null)
                        {
                            CurrencyManager manager = (CurrencyManager)repeater.BindingContext[repeater.DataSource, repeater.DataMember];
                            // The current row shows the arrow only while focus is outside the
                            // repeater.
                            if (index == manager.Position)
                            {
                                if (ParentForm != null && ParentForm.ActiveControl != null
                                                            && ParentForm.ActiveControl.Parent != Parent)
                                    image = ResourceCache.DataGridRowRight;
                            }
                        }
                    }

                    if (image == null && isNew)
                    {
                        image = ResourceCache.DataGridRowStar;
                    }
                }
                if (image != null)
                {
                    // transparency required for some controls (Net 1.1)
                    image.MakeTransparent();

                    e.Graphics.DrawImageUnscaled(image, 4, 3);
                }
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Indicates whether the specified control can be extended by this component.  
        /// Can be extended if it is a supported type.
        /// </summary>
        /// <param name="extendee">The control to be extended.</param>
        /// <returns>True if the control is a supported type; otherwise false.</returns>
        public bool CanExtend(object extendee)
        {
            // Only these control types get the MappingName property in the designer.
            return extendee is Label
                   || extendee is TextBox
                   || extendee is Button
                   || extendee is CheckBox
                   || extendee is ListControl
                   || extendee is NumericUpDown
                   || extendee is RadioButton
                   || extendee is PictureBox
                   || extendee is DateTimePicker
                   || extendee is MonthCalendar;
        }
        #endregion

        #region Member Class PropertyChangedEventData
        /// <summary>
        /// Holds the descriptor for one property so a plain value-changed callback can refresh the
        /// controls mapped to that property. Used for items that do not implement
        /// INotifyPropertyChanged.
        /// </summary>
        class PropertyChangedEventData
        {
            PropertyDescriptor property;
            DataRepeaterRow dataRepeaterRow;
            public PropertyChangedEventData(PropertyDescriptor property, DataRepeaterRow dataRepeaterRow)
            {
                this.property = property;
                this.dataRepeaterRow = dataRepeaterRow;
            }

            public void dataItem_PropertyChanged(object sender, EventArgs e)
            {
                dataRepeaterRow.HandlePropertyChanged(property);
            }
        }
        #endregion

        #region Designer Code
        /// <summary>
        /// Releases the theme handle and the designer components.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The theme handle came from OpenThemeData in OnPaint and is closed only when
                // managed resources are disposed.
                if (hTheme != IntPtr.Zero)
                {
                    HandleRef themeHandle = new HandleRef(this, hTheme);
                    NativeMethods.CloseThemeData(themeHandle);
                }
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataRepeaterRow));
            this.deleteButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DeleteButton
            // 
            this.deleteButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteButton.Image")));
            this.deleteButton.Location = new System.Drawing.Point(5, 24);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(24, 23);
            this.deleteButton.TabIndex = 0;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // DataRepeaterRow
            // 
            this.Controls.Add(this.deleteButton);
            this.Name = "DataRepeaterRow";
            this.Size = new System.Drawing.Size(488, 96);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
