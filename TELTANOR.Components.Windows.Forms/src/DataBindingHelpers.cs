namespace TELTANOR.Components.Windows.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Provides methods for various data binding functions.
    /// </summary>
    public static class DataBindingHelpers
    {
        #region Private Static Events.

        /// <summary>
        /// Occurs when the <see cref="BalloonToolTip"/> event handlers required to remove the <see cref="BalloonToolTip"/> must be added.
        /// </summary>
        static event EventHandler<RemoveBalloonEventArgs> removeBalloonHandlersRequired;

        #endregion Private Static Events.

        #region Public Static Events.

        /// <summary>
        /// Occurs when the <see cref="BalloonToolTip"/> event handlers required to remove the <see cref="BalloonToolTip"/> must be added.
        /// </summary>
        public static event EventHandler<RemoveBalloonEventArgs> RemoveBalloonHandlersRequired
        {
            // The public accessors only forward to the private field, so the event can be raised
            // only from inside this class.
            add
            {
                removeBalloonHandlersRequired += value;
            }
            remove
            {
                removeBalloonHandlersRequired -= value;
            }
        }

        #endregion Public Static Events.

        #region Event Invokers.

        /// <summary>
        /// Called when the <see cref="BalloonToolTip"/> event handlers required to remove the <see cref="BalloonToolTip"/> must be added.
        /// </summary>
        /// <param name="e">The event data.</param>
        static void OnRemoveBalloonHandlersRequired(RemoveBalloonEventArgs e)
        {
            // The sender is null because the event is static and has no owning instance.
            if (removeBalloonHandlersRequired != null)
                removeBalloonHandlersRequired(null, e);
        }

        #endregion Event Invokers.
            
        #region Public Static Methods.

        /// <summary>
        /// Binds the items in the <see cref="ComboBox"/>, without specifying the data source value and data source display member.
        /// </summary>
        /// <param name="comboBox">The <see cref="ComboBox"/> to bind.</param>
        /// <param name="displayMember">The <see cref="ComboBox.DisplayMember"/>.</param>
        /// <param name="valueMember">The <see cref="ComboBox.ValueMember"/>.</param>
        /// <param name="dataSource">The <see cref="ComboBox.DataSource"/>.</param>
        public static void BindComboBoxItems(ComboBox comboBox, string displayMember, string valueMember, object dataSource)
        {
            // The existing text is captured before rebinding because setting DataSource and then
            // SelectedIndex to -1 clears the Text. Empty text counts as nothing to restore, so a
            // cleared editable box stays cleared.
            string existingText;
            if (comboBox.Text.Length > 0)
                existingText = comboBox.Text;
            else
                existingText = null;

            // Wrapping the source in its own BindingSource gives the combo box a separate currency
            // manager. Selecting an item therefore does not move the current position of other
            // controls bound to the same list.
            BindingSource bindingSource = new BindingSource(dataSource, null);

            // BeginUpdate and EndUpdate keep the list from repainting while the members, data
            // source and selection change one after another.
            comboBox.BeginUpdate();
            // DisplayMember and ValueMember are set before DataSource so the items are built once
            // with the right members.
            comboBox.DisplayMember = displayMember;
            comboBox.ValueMember = valueMember;
            comboBox.DataSource = bindingSource;
            // Assigning a data source selects the first item. Resetting the index to -1 leaves
            // nothing selected until the caller or the user picks a value.
            comboBox.SelectedIndex = -1;
            comboBox.EndUpdate();

            // The saved text is put back after EndUpdate so that it survives the reset of the
            // selected index above.
            if (existingText != null)
                comboBox.Text = existingText;
        }

        /// <summary>
        /// Binds the <see cref="LookupUserControl.SelectedValue"/> to a lookup <see cref="UserControl"/>.
        /// </summary>
        /// <param name="lookupUserControl">The <see cref="LookupUserControl"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindLookupUserControl(LookupUserControl lookupUserControl, object dataSource, string dataMember)
        {
            // Formatting is enabled so that the Parse handler below runs. No update mode is given,
            // so the binding uses the default mode.
            Binding selectedValueBinding = new Binding("SelectedValue", dataSource, dataMember, true);

            // Clearing the text does not always change SelectedValue. After validation with empty
            // text, the current value is written explicitly so the source receives the cleared
            // value. The DataBindings count check skips this when the bindings have been removed.
            lookupUserControl.Validated += delegate(object sender, EventArgs e)
            {
                if (lookupUserControl.Text.Length == 0 && lookupUserControl.DataBindings.Count > 0)
                    lookupUserControl.DataBindings["SelectedValue"].WriteValue();
            };

            // An empty selection arrives as DBNull. A nullable int property cannot take DBNull, so
            // it is turned into null before the value is written.
            selectedValueBinding.Parse += delegate(object sender, ConvertEventArgs e)
            {
                if (e.DesiredType == typeof(int?) && e.Value == DBNull.Value)
                    e.Value = null;
            };

            lookupUserControl.DataBindings.Add(selectedValueBinding);
        }

        /// <summary>
        /// Binds the <see cref="ComboBox.SelectedValue"/> to a <see cref="ComboBox"/>.
        /// </summary>
        /// <param name="comboBox">The <see cref="ComboBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindComboBoxSelectedValue(ComboBox comboBox, object dataSource, string dataMember)
        {
            DataSourceUpdateMode dataSourceUpdateMode;
            // A DropDownList only changes through selecting an item, so each change is written at
            // once. Editable styles wait for validation so that partly typed text is not pushed
            // into the source.
            if (comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
                dataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;
            else
                dataSourceUpdateMode = DataSourceUpdateMode.OnValidation;

            Binding binding = new Binding("SelectedValue", dataSource, dataMember, true, dataSourceUpdateMode);

            // Only editable styles can have their text cleared by typing.
            if (comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                // When the text becomes empty, the value is written immediately rather than on
                // validation. This lets the source see the cleared selection at once.
                comboBox.TextChanged += delegate(object sender, EventArgs e)
                {
                    if (comboBox.Text.Length == 0 && comboBox.DataBindings.Count > 0)
                        comboBox.DataBindings["SelectedValue"].WriteValue();
                };
            }

            binding.Parse += delegate(object sender, ConvertEventArgs e)
            {
                if (e.DesiredType == typeof(int?) && e.Value == DBNull.Value)
                    e.Value = null;
                else if (e.DesiredType == typeof(Guid) && e.Value == DBNull.Value)
                    e.Value = Guid.Empty;
            };

            // The binding is added last, after its Parse handler is attached, so the handler is in
            // place for the first write.
            comboBox.DataBindings.Add(binding);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a <see cref="TextBox"/>.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindTextBoxText(TextBox textBox, object dataSource, string dataMember)
        {
            // Passing string.Empty as the null value shows a null source value as empty text.
            // Empty text is treated as null when written back. Changes are written on validation,
            // not on each keystroke.
            textBox.DataBindings.Add("Text", dataSource, dataMember, true, DataSourceUpdateMode.OnValidation, string.Empty);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a <see cref="ComboBox"/>.
        /// </summary>
        /// <param name="comboBox">The <see cref="ComboBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        /// <param name="maxLength">The maximum number of characters that can be entered.</param>
        public static void BindComboBoxText(ComboBox comboBox, object dataSource, string dataMember, int maxLength)
        {
            // MaxLength is set before binding, so typing is limited from the start.
            comboBox.MaxLength = maxLength;

            comboBox.DataBindings.Add("Text", dataSource, dataMember, true, DataSourceUpdateMode.OnValidation, string.Empty);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a <see cref="TextBox"/>.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        /// <param name="maxLength">The maximum number of characters that can be entered.</param>
        public static void BindTextBoxText(TextBox textBox, object dataSource, string dataMember, int maxLength)
        {
            // The length limit is applied before the shared overload adds the binding.
            textBox.MaxLength = maxLength;
          
            BindTextBoxText(textBox, dataSource, dataMember);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a <see cref="TextBox"/>.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="parentDataMember">The parent property or list to bind to.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        /// <param name="maxLength">The maximum number of characters that can be entered.</param>
        public static void BindTextBoxText(TextBox textBox, object dataSource, string parentDataMember, string dataMember, int maxLength)
        {
            textBox.MaxLength = maxLength;

            // The two members are joined into a dotted path that navigates from the parent member
            // to the child property. For example, "Address" and "City" become "Address.City".
            string fullDataMember = parentDataMember + "." + dataMember;

            BindTextBoxText(textBox, dataSource, fullDataMember);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a <see cref="TextBox"/>.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindReadOnlyTextBoxText(TextBox textBox, object dataSource, string dataMember)
        {
            // DataSourceUpdateMode.Never means edits in the control are never written back to the
            // source.
            textBox.DataBindings.Add("Text", dataSource, dataMember, true, DataSourceUpdateMode.Never, string.Empty);
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a read only <see cref="TextBox"/>, formatting the data as a date.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindReadOnlyTextBoxTextFormatDate(TextBox textBox, object dataSource, string dataMember)
        {
            // The binding never writes back, so it is refused on an editable box. Otherwise a user
            // could type text that is silently discarded.
            if (!textBox.ReadOnly)
                throw new InvalidOperationException("Read-only bindings should only be used with a textbox with the ReadOnly property set to true.");

            // The format gives the day without a leading zero, the current culture's abbreviated
            // month name and a four-digit year, joined by hyphens. A null value shows as empty
            // text.
            textBox.DataBindings.Add("Text", dataSource, dataMember, true, DataSourceUpdateMode.Never, string.Empty, "d-MMM-yyyy");
        }

        /// <summary>
        /// Binds the <see cref="Control.Text"/> to a read only <see cref="TextBox"/>, formatting the data as a short date.
        /// </summary>
        /// <param name="textBox">The <see cref="TextBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindReadOnlyTextBoxTextFormatShortDate(TextBox textBox, object dataSource, string dataMember)
        {
            if (!textBox.ReadOnly)
                throw new InvalidOperationException("Read-only bindings should only be used with a textbox with the ReadOnly property set to true.");

            // This is the same layout as the full date format, but with a two-digit year.
            textBox.DataBindings.Add("Text", dataSource, dataMember, true, DataSourceUpdateMode.Never, string.Empty, "d-MMM-yy");
        }

        /// <summary>
        /// Binds the <see cref="ExtendedDateTimePicker.NullableValue"/> to an <see cref="ExtendedDateTimePicker"/>.
        /// </summary>
        /// <param name="dateTimePicker">The <see cref="ExtendedDateTimePicker"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindDateTimePicker(ExtendedDateTimePicker dateTimePicker, object dataSource, string dataMember)
        {
            // Formatting is enabled so null and type conversion go through the binding. No update
            // mode is given, so the default applies.
            dateTimePicker.DataBindings.Add("NullableValue", dataSource, dataMember, true);
        }

        /// <summary>
        /// Binds the <see cref="NumberBox.NullableValue"/> to a <see cref="NumberBox"/>.
        /// </summary>
        /// <param name="numberBox">The <see cref="NumberBox"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindNumberBoxValue(NumberBox numberBox, object dataSource, string dataMember)
        {
            // This is the same pattern as the date picker: the nullable property is bound with
            // formatting enabled and the default update mode.
            numberBox.DataBindings.Add("NullableValue", dataSource, dataMember, true);
        }

        /// <summary>
        /// Binds the <see cref="CompositeDateTimePicker.NullableValue"/> to an <see cref="CompositeDateTimePicker"/>.
        /// </summary>
        /// <param name="compositeDateTimePicker">The <see cref="CompositeDateTimePicker"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="parentDataMember">The parent property or list to bind to.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindCompositeDateTimePicker(CompositeDateTimePicker compositeDateTimePicker, object dataSource, string parentDataMember, string dataMember)
        {
            // The members are joined into a dotted navigation path, the same way as in the text
            // box overload.
            string fullDataMember = parentDataMember + "." + dataMember;

            BindCompositeDateTimePicker(compositeDateTimePicker, dataSource, fullDataMember);
        }

        /// <summary>
        /// Binds the <see cref="CompositeDateTimePicker.NullableValue"/> to an <see cref="CompositeDateTimePicker"/>.
        /// </summary>
        /// <param name="compositeDateTimePicker">The <see cref="CompositeDateTimePicker"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="dataMember">The property or list to bind to.</param>
        public static void BindCompositeDateTimePicker(CompositeDateTimePicker compositeDateTimePicker, object dataSource, string dataMember)
        {
            // Changes are written on validation, so a partly entered date is not pushed into the
            // source.
            Binding binding = new Binding("NullableValue", dataSource, dataMember, true, DataSourceUpdateMode.OnValidation);

            binding.Parse += delegate(object sender, ConvertEventArgs e)
            {
                // A cleared picker produces DBNull. It is turned into null so that a nullable
                // DateTime property can accept it.
                if (e.DesiredType == typeof(DateTime?) && e.Value == DBNull.Value)
                    e.Value = null;
            };

            compositeDateTimePicker.DataBindings.Add(binding);
        }

        /// <summary>
        /// Binds a <see cref="UserControl"/> displaying the last update details.
        /// </summary>
        /// <param name="lastUpdatedUserControl">The <see cref="UserControl"/> to bind.</param>
        /// <param name="dataSource">The source of the data.</param>
        /// <param name="lastUpdatedUserDataMember">The last updated user property or list to bind to.</param>
        /// <param name="lastUpdatedDataDataMember">The last updated date property or list to bind to.</param>
        public static void BindLastUpdatedUserControl(LastUpdatedUserControl lastUpdatedUserControl, object dataSource, string lastUpdatedUserDataMember, string lastUpdatedDataDataMember)
        {
            // Formatting is not enabled for these bindings, so values pass to the control without
            // conversion.
            lastUpdatedUserControl.DataBindings.Add("LastUpdatedUser", dataSource, lastUpdatedUserDataMember);
            lastUpdatedUserControl.DataBindings.Add("LastUpdatedDate", dataSource, lastUpdatedDataDataMember);
        }

        /// <summary>
        /// Binds a <see cref="CheckBox"/> which accepts null used a an intermediate value.
        /// </summary>
        public static void BindCheckBoxChecked(CheckBox checkBox, object dataSource, string dataMember)
        {

            // Each click is written at once. This is the same rule as for a DropDownList.
            Binding binding = new Binding("Checked", dataSource, dataMember, true, DataSourceUpdateMode.OnPropertyChanged);

            binding.Format += delegate(object sender, ConvertEventArgs e)
            {
                // A null source value is shown as unchecked because Checked cannot hold null.
                // Nothing converts the value back on this binding, so a null source stays null
                // until the user clicks the box.
                if (e.DesiredType == typeof(bool) && e.Value == null)
                    e.Value = false;
            };

            checkBox.DataBindings.Add(binding);
        }

        /// <summary>
        /// Gets a <see cref="Control"/> from the <see cref="BindingsCollection"/> which is bound to the specified column name.
        /// </summary>
        /// <param name="bindings">The <see cref="BindingsCollection"/> from which to retrieve the <see cref="Control"/>.</param>
        /// <param name="boundColumnName">The name of the column which is bound to the <see cref="Control"/>.</param>
        /// <returns>
        /// The <see cref="Control"/> bound to the specified column name, or <see langword="null"/> if no <see cref="Control"/> is found.
        /// </returns>
        static Control GetBoundControl(BindingsCollection bindings, string boundColumnName)
        {
            // The match is on BindingField, which is the last part of the member path, not the
            // whole path. If several bindings share that name, the first one in the collection
            // wins.
            foreach (Binding binding in bindings)
            {
                if (binding.BindingMemberInfo.BindingField == boundColumnName)
                    return binding.Control;
            }

            // A null result makes the caller throw, because every reported error must have a
            // control.
            return null;
        }

        /// <summary>
        /// Gets the <see cref="TabPage"/> in which a <see cref="Control"/> is located.
        /// </summary>
        /// <param name="control">The <see cref="Control"/>.</param>
        /// <returns>
        /// The <see cref="TabPage"/> in which a <see cref="Control"/> is located on <paramref name="control"/>, or <see langword="null"/> if no <see cref="TabControl"/> exists in any parent of <paramref name="control"/>.
        /// </returns>
        static TabPage GetTabPageParent(Control control)
        {
            // The walk goes up one parent at a time. A null result means no TabPage was found
            // before reaching the top of the chain.
            if (control.Parent == null)
                return null;

            TabPage tabPage = control.Parent as TabPage;
            if (tabPage == null)
                return GetTabPageParent(control.Parent);

            return tabPage;
        }

        /// <summary>
        /// Gets a value indicating whether the tab index of a <see cref="Control"/> is earlier than the tab index of another <see cref="Control"/>, regardless of container.
        /// </summary>
        /// <param name="control1">The first <see cref="Control"/>.</param>
        /// <param name="control2">The second <see cref="Control"/>.</param>
        /// <returns>
        /// <see langword="true"/> if the tab index of <paramref name="control1"/> is earlier than the tab index of <paramref name="control2"/>, otherwise <see langword="false"/>.
        /// </returns>
        static bool IsTabIndexBefore(Control control1, Control control2)
        {
            // TabIndex only orders siblings, so it is compared directly only when both controls
            // share a parent.
            if (control1.Parent == control2.Parent)
                return control1.TabIndex < control2.TabIndex;

            return IsControlBefore(control1, control2);
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="Control"/> is before another <see cref="Control"/>, regardless of container.
        /// </summary>
        /// <param name="control1">The first <see cref="Control"/>.</param>
        /// <param name="control2">The second <see cref="Control"/>.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="control1"/> is before <paramref name="control2"/>, otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// This does not work properly when the second control is in a descendent container of the container containing the first control.
        /// </remarks>
        static bool IsControlBefore(Control control1, Control control2)
        {
            // Both controls must have a parent, and each chain of parents must reach a Form.
            // Otherwise the walk meets a null parent.
            Control parent1 = control1.Parent;
            Control parent2 = control2.Parent;

            // For each ancestor of the first control below the form, the ancestors of the second
            // control are searched for a shared parent. When one is found, the TabIndex values of
            // those two sibling ancestors decide the order.
            while (!(parent1.Parent is Form))
            {
                while (!(parent2.Parent is Form))
                {
                    if (parent1.Parent == parent2.Parent)
                        return parent1.TabIndex < parent2.TabIndex;

                    parent2 = parent2.Parent;
                }

                parent1 = parent1.Parent;
            }

            // False is returned when no shared ancestor below the form is found.
            return false;
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in a collection of <see cref="IValidatableObject"/>s, focusing on the first error.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IValidatableObject"/> in the collection.</typeparam>
        /// <param name="collection">The collection of <see cref="IValidatableObject"/>s.</param>
        /// <param name="bindingContext">The <see cref="BindingManagerBase"/> via which access to the owner <see cref="Form"/> or <see cref="ContainerControl"/> is provided.</param>
        /// <remarks>
        /// The <paramref name="collection"/> must implement <see cref="IList"/> cross-type if <paramref name="T"/> does not specify the properties defined on the list wrapped by <see cref="BindingSource"/>.
        /// </remarks>
        public static void ShowBalloonForFirstError<T>(IList<T> collection, BindingManagerBase bindingContext) where T : IValidatableObject
        {
            ShowBalloonForFirstError(collection, null, bindingContext);
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in a collection of <see cref="IValidatableObject"/>s, focusing on the first error.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IValidatableObject"/> in the collection.</typeparam>
        /// <param name="collection"><para>The collection of <see cref="IValidatableObject"/>s.</para></param>
        /// <param name="unboundProperties">The unbound properties, an <see cref="IDictionary{TKey,TValue}"/> containing the properties and their bound controls.</param>
        /// <param name="bindingContext">The <see cref="BindingManagerBase"/> via which access to the owner <see cref="Form"/> or <see cref="ContainerControl"/> is provided.</param>
        public static void ShowBalloonForFirstError<T>(IList<T> collection, IDictionary<string, Control> unboundProperties, BindingManagerBase bindingContext) where T : IValidatableObject
        {
            // Only the first item that has errors is shown, so when several items have errors the
            // binding position ends at the first one.
            for (int itemIndex = 0; itemIndex < collection.Count; itemIndex++)
            {
                T item = collection[itemIndex];
                if (item.HasErrors)
                {
                    // The position is moved first so that the bound controls display this item.
                    // The controls found through the bindings then show the values that the errors
                    // refer to.
                    if (bindingContext.Position != itemIndex)
                        bindingContext.Position = itemIndex;

                    ShowBalloonForFirstError(item, unboundProperties, bindingContext);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in a <see cref="IList"/> of <see cref="IValidatableObject"/>s, focusing on the first error.
        /// </summary>
        /// <param name="collection">The <see cref="IValidatableObject"/>s.</param>
        /// <param name="bindingContext">The <see cref="BindingManagerBase"/> via which access to the owner <see cref="Form"/> or <see cref="ContainerControl"/> is provided.</param>
        public static void ShowBalloonForFirstError(IList collection, BindingManagerBase bindingContext)
        {
            for (int itemIndex = 0; itemIndex < collection.Count; itemIndex++)
            {
                // Items that do not implement IValidatableObject are skipped rather than causing
                // an error.
                IValidatableObject item = collection[itemIndex] as IValidatableObject;
                if (item != null && item.HasErrors)
                {
                    if (bindingContext.Position != itemIndex)
                        bindingContext.Position = itemIndex;

                    ShowBalloonForFirstError(item, bindingContext);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in a collection of <see cref="IValidatableObject"/>s, focusing on the first error.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IValidatableObject"/> in the collection.</typeparam>
        /// <param name="collection">The collection of <see cref="IValidatableObject"/>s.</param>
        /// <param name="dataGridView">The <see cref="DataGridView"/>.</param>
        /// <returns><see langword="true"/> if an error is found, otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// The <paramref name="collection"/> must implement <see cref="IList"/> cross-type if <paramref name="T"/> does not specify the properties defined on the list wrapped by <see cref="BindingSource"/>.
        /// <para>The <see cref="DataGridView"/> must be in a <see cref="TabPage"/>, and must be its only child control.</para>
        /// </remarks>
        public static bool ShowBalloonForFirstError<T>(IList<T> collection, DataGridView dataGridView) where T : IValidatableObject
        {
            for (int itemIndex = 0; itemIndex < collection.Count; itemIndex++)
            {
                T item = collection[itemIndex];
                if (item.HasErrors)
                {
                    // Only the first key in the Errors enumeration is shown. Which property comes
                    // first depends on the enumeration order of the dictionary.
                    IEnumerator<string> errorsEnumerator = item.Errors.Keys.GetEnumerator();
                    errorsEnumerator.MoveNext();
                    string property = errorsEnumerator.Current;

                    DataGridViewColumn dataGridViewColumn = null;
                    // The column is matched on DataPropertyName, so unbound columns can never be
                    // chosen.
                    foreach (DataGridViewColumn dataGridViewColumnIn in dataGridView.Columns)
                    {
                        if (dataGridViewColumnIn.DataPropertyName == property)
                        {
                            dataGridViewColumn = dataGridViewColumnIn;
                            break;
                        }
                    }

                    // If no column is bound to the property, the item is skipped and the search
                    // goes on to the next one. The list view overload throws in this case instead.
                    if (dataGridViewColumn != null)
                    {
                        TabPage tabPage = GetTabPageParent(dataGridView);
                        TabControl tabControl = null;

                        if (tabPage != null)
                        {
                            // The cast assumes that a TabPage's parent is a TabControl.
                            tabControl = (TabControl)tabPage.Parent;
                            if (tabControl.SelectedTab != tabPage)
                                tabControl.SelectedTab = tabPage;
                        }

                        // The row is scrolled into view first because GetCellDisplayRectangle
                        // returns an empty rectangle for a cell that is not displayed. Without
                        // this, the balloon would be placed at the grid's corner.
                        dataGridView.FirstDisplayedScrollingRowIndex = itemIndex;
                        dataGridView.Rows[itemIndex].Selected = true;

                        // Passing true asks for the cut-off rectangle, so a cell that is only
                        // partly visible still gives its visible area.
                        Rectangle cellBounds = dataGridView.GetCellDisplayRectangle(dataGridViewColumn.Index, itemIndex, true);

                        BalloonToolTip balloonToolTip = new BalloonToolTip();
                        balloonToolTip.ShowAlways = true;

                        // A 5 pixel inset puts the balloon's point inside the cell rather than on
                        // its border. For example, a cell at (120, 40) places the balloon at (125,
                        // 45).
                        int locationX = cellBounds.X + 5;
                        int locationY = cellBounds.Y + 5;

                        // Exact positioning is enabled so that BalloonPosition is used instead of
                        // the control's own location.
                        balloonToolTip.UseExactPositioning = true;
                        balloonToolTip.BalloonPosition = new Point(locationX, locationY);

                        string errorText = item.Errors[property];
                        balloonToolTip.SetToolTip(dataGridView, errorText);

                        // The state object keeps the references that the handlers need to
                        // unsubscribe themselves. Whichever event fires first hides the balloon
                        // and removes all the handlers.
                        DataGridViewBalloonToolTipState balloonToolTipState = new DataGridViewBalloonToolTipState(balloonToolTip, dataGridView, tabControl);

                        dataGridView.CellBeginEdit += balloonToolTipState.dataGridView_CellBeginEdit;
                        dataGridView.CellEnter += balloonToolTipState.dataGridView_CellEnter;
                        if (tabControl != null)
                            tabControl.SelectedIndexChanged += balloonToolTipState.tabControl_SelectedIndexChanged;

                        // Only the first item with a matching column gets a balloon. The later
                        // items are not examined.
                        return true;
                    }
                }
            }

            // False means no item both has errors and has a column bound to its first error
            // property.
            return false;
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in a collection of <see cref="IValidatableObject"/>s, focusing on the first error.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IValidatableObject"/> in the collection.</typeparam>
        /// <param name="collection">The collection of <see cref="IValidatableObject"/>s.</param>
        /// <param name="listView">The <see cref="ExtendedListView"/>.</param>
        /// <remarks>
        /// The <paramref name="collection"/> must implement <see cref="IList"/> cross-type if <paramref name="T"/> does not specify the properties defined on the list wrapped by <see cref="BindingSource"/>.
        /// <para>The <see cref="ExtendedListView"/> must be in a <see cref="TabPage"/>, and must be its only child control.</para>
        /// </remarks>
        public static void ShowBalloonForFirstError<T>(IList<T> collection, ExtendedListView listView) where T : IValidatableObject
        {
            for (int itemIndex = 0; itemIndex < collection.Count; itemIndex++)
            {
                T item = collection[itemIndex];
                if (item.HasErrors)
                {
                    IEnumerator<string> errorsEnumerator = item.Errors.Keys.GetEnumerator();
                    errorsEnumerator.MoveNext();
                    string property = errorsEnumerator.Current;

                    ExtendedColumnHeader columnHeader = null;
                    foreach (ExtendedColumnHeader columnHeaderIn in listView.Columns)
                    {
                        if (columnHeaderIn.MappingName == property)
                        {
                            columnHeader = columnHeaderIn;
                            break;
                        }
                    }

                    // Unlike the grid overload, a missing column is an error here rather than a
                    // reason to skip the item.
                    if (columnHeader == null)
                        throw new InvalidOperationException(string.Format("There is no column bound to the property {0}.", property));

                    TabPage tabPage = GetTabPageParent(listView);
                    TabControl tabControl = null;

                    if (tabPage != null)
                    {
                        tabControl = (TabControl)tabPage.Parent;
                        if (tabControl.SelectedTab != tabPage)
                            tabControl.SelectedTab = tabPage;
                    }

                    // GetItemRect covers the whole row starting at the left edge. The widths of
                    // the columns before the target are added to move X to the start of the target
                    // column. For example, with widths of 80 and 120 and a DisplayIndex of 2, X
                    // moves right by 200.
                    Rectangle itemBounds = listView.GetItemRect(itemIndex);
                    if (columnHeader.DisplayIndex > 0)
                    {
                        // itemIndex is reused as the column counter here, so the outer loop must
                        // not continue after this point. The return below ends it.
                        for (itemIndex = 0; itemIndex < columnHeader.DisplayIndex; itemIndex++)
                            itemBounds.X += listView.Columns[itemIndex].Width;
                    }

                    BalloonToolTip balloonToolTip = new BalloonToolTip();
                    balloonToolTip.ShowAlways = true;

                    // The same 5 pixel inset as the grid overload is used, so the balloon points
                    // inside the cell.
                    int locationX = itemBounds.X + 5;
                    int locationY = itemBounds.Y + 5;

                    balloonToolTip.UseExactPositioning = true;
                    balloonToolTip.BalloonPosition = new Point(locationX, locationY);

                    string errorText = item.Errors[property];
                    balloonToolTip.SetToolTip(listView, errorText);

                    // As with the grid, the state object lets each handler hide the balloon and
                    // remove every subscription once.
                    ListViewBalloonToolTipState balloonToolTipState = new ListViewBalloonToolTipState(balloonToolTip, listView, tabControl);

                    listView.SelectedIndexChanged += balloonToolTipState.listView_SelectedIndexChanged;
                    if (tabControl != null)
                        tabControl.SelectedIndexChanged += balloonToolTipState.tabControl_SelectedIndexChanged;

                    // Only the first item with errors gets a balloon.
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in an <see cref="IValidatableObject"/>, focusing on the first error.
        /// </summary>
        /// <param name="businessObject">The <see cref="IValidatableObject"/>.</param>
        /// <param name="bindingContext">The <see cref="BindingManagerBase"/> via which access to the owner <see cref="Form"/> or <see cref="ContainerControl"/> is provided.</param>
        public static void ShowBalloonForFirstError(IValidatableObject businessObject, BindingManagerBase bindingContext)
        {
            ShowBalloonForFirstError(businessObject, null, bindingContext);
        }

        /// <summary>
        /// Shows the <see cref="BalloonToolTip"/> if there are errors in an <see cref="IValidatableObject"/>, focusing on the first error.
        /// </summary>
        /// <param name="businessObject">The <see cref="IValidatableObject"/>.</param>
        /// <param name="unboundProperties">The unbound properties, an <see cref="IDictionary{TKey,TValue}"/> containing the properties and their bound controls.</param>
        /// <param name="bindingContext">The <see cref="BindingManagerBase"/> via which access to the owner <see cref="Form"/> or <see cref="ContainerControl"/> is provided.</param>
        public static void ShowBalloonForFirstError(IValidatableObject businessObject, IDictionary<string, Control> unboundProperties, BindingManagerBase bindingContext)
        {
            Control control = null;
            string property = null;

            // Every error property is examined, and the one whose control comes first in tab order
            // is kept. The balloon therefore appears where the user would meet the first error
            // when tabbing through the form.
            foreach (string errorProperty in businessObject.Errors.Keys)
            {
                Control currentControl;
                // Properties passed in unboundProperties take priority over the data bindings.
                // This covers controls that are filled without binding.
                if (unboundProperties != null && unboundProperties.ContainsKey(errorProperty))
                    currentControl = unboundProperties[errorProperty];
                else
                    currentControl = GetBoundControl(bindingContext.Bindings, errorProperty);

                // Every error must map to a control, even one that would not come first. A single
                // property with no control stops the whole search.
                if (currentControl == null)
                    throw new InvalidOperationException(string.Format("There is no control bound to the property {0}.", errorProperty));

                if (control == null || IsTabIndexBefore(currentControl, control))
                {
                    control = currentControl;
                    property = errorProperty;
                }
            }

            // If the object reports no error keys, nothing is shown.
            if (control != null)
            {
                TabPage tabPage = GetTabPageParent(control);
                TabControl tabControl = null;

                if (tabPage != null)
                {
                    // The owning tab is selected before Focus is called, because a control on a
                    // hidden page cannot take focus.
                    tabControl = (TabControl)tabPage.Parent;
                    if (tabControl.SelectedTab != tabPage)
                        tabControl.SelectedTab = tabPage;
                }

                // Focus is set before the tooltip is attached, so the edit balloon appears on the
                // field that is now active.
                control.Focus();

                string errorText = businessObject.Errors[property];

                ComboBox comboBox = null;
                TextBox textBox = control as TextBox;
                if (textBox == null)
                    comboBox = control as ComboBox;

                // Text boxes and editable combo boxes have an edit field and get an
                // EditBalloonToolTip. A DropDownList has no edit field, so it falls through to the
                // plain balloon.
                if (textBox != null || (comboBox != null && comboBox.DropDownStyle != ComboBoxStyle.DropDownList))
                {
                    EditBalloonToolTip editBalloonToolTip = new EditBalloonToolTip();
                    if (textBox != null)
                        editBalloonToolTip.SetToolTip(textBox, errorText);
                    else
                        editBalloonToolTip.SetToolTip(comboBox, errorText);

                    // No removal handlers are attached on this path.
                    return;
                }

                BalloonToolTip balloonToolTip = new BalloonToolTip();
                balloonToolTip.ShowAlways = true;

                UserControl userControl = control as UserControl;
                // User controls use top-left alignment, so the balloon points at their corner and
                // not at their centre.
                if (userControl != null)
                    balloonToolTip.Alignment = ContentAlignment.TopLeft;

                balloonToolTip.SetToolTip(control, errorText);

                // Only DropDownList combo boxes reach this point, because editable ones returned
                // above. Opening the list hides the balloon.
                if (comboBox != null)
                {
                    ComboBoxBalloonToolTipState balloonToolTipState = new ComboBoxBalloonToolTipState(balloonToolTip, comboBox, tabControl);

                    comboBox.DropDown += balloonToolTipState.comboBox_DropDown;
                    if (tabControl != null)
                        tabControl.SelectedIndexChanged += balloonToolTipState.tabControl_SelectedIndexChanged;
                }
                else if (userControl != null)
                {
                    UserControlBalloonToolTipState balloonToolTipState = new UserControlBalloonToolTipState(balloonToolTip, userControl, tabControl);

                    // A click on the user control hides the balloon. Other ways of removing it are
                    // left to the subscribers of RemoveBalloonHandlersRequired.
                    userControl.Click += balloonToolTipState.userControl_Click;

                    RemoveBalloonEventArgs removeArgs = new RemoveBalloonEventArgs(balloonToolTip, control);
                    // The event is raised with the balloon and the control, so that a host that
                    // knows the control's own events can attach handlers to remove the balloon.
                    OnRemoveBalloonHandlersRequired(removeArgs);
                    if (tabControl != null)
                        tabControl.SelectedIndexChanged += balloonToolTipState.tabControl_SelectedIndexChanged;
                }
                else if (tabControl != null)
                {
                    // A plain control inside a tab only loses its balloon when the tab changes, or
                    // through the handlers that the event subscribers add. A plain control outside
                    // any tab gets no removal handlers here.
                    ControlBalloonToolTipState balloonToolTipState = new ControlBalloonToolTipState(balloonToolTip, control, tabControl);

                    RemoveBalloonEventArgs removeArgs = new RemoveBalloonEventArgs(balloonToolTip, control);
                    OnRemoveBalloonHandlersRequired(removeArgs);
                    tabControl.SelectedIndexChanged += balloonToolTipState.tabControl_SelectedIndexChanged;
                }
            }
        }

        /// <summary>
        /// Returns the text that is displayed of the specified item using the specified <paramref name="displayMember"/>.
        /// </summary>
        /// <param name="item">The item for which to return the display text.</param>
        /// <param name="displayMember">A string that specifies the property name of the object to use for display purposes.</param>
        /// <param name="properties">The item's properties.</param>
        /// <returns>The text that represents the specified item.</returns>
        /// <remarks>
        /// This method will return the <see cref="string.Empty"/>, rather than <see langword="null"/>, if the value of the <paramref name="displayMember"/> is <see langword="null"/>.
        /// </remarks>
        public static string GetItemText(object item, string displayMember, PropertyDescriptorCollection properties)
        {
            // If the property cannot be read, the item itself is formatted instead of the property
            // value.
            item = GetItemPropertyValue(item, displayMember, properties);

            if (item == null)
                return string.Empty;

            // The current culture is used, so numbers and dates appear as the user's locale shows
            // them.
            return Convert.ToString(item, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text that is displayed of the specified item using the specified <paramref name="displayMember"/>.
        /// </summary>
        /// <param name="item">The item for which to return the display text.</param>
        /// <param name="displayMember">A string that specifies the property name of the object to use for display purposes.</param>
        /// <param name="currencyManager">The <see cref="CurrencyManager"/> used to retrieve the properties of the item.</param>
        /// <returns>The text that represents the specified item.</returns>
        /// <remarks>
        /// This method will return the <see cref="string.Empty"/>, rather than <see langword="null"/>, if the value of the <paramref name="displayMember"/> is <see langword="null"/>.
        /// </remarks>
        public static string GetItemText(object item, string displayMember, CurrencyManager currencyManager)
        {
            item = GetItemPropertyValue(item, displayMember, currencyManager);

            if (item == null)
                return string.Empty;

            return Convert.ToString(item, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value of the request property of the specified item.
        /// </summary>
        /// <param name="item">The item for which to return the display text.</param>
        /// <param name="field">A string that specifies the property name of the object whose value is requried for display purposes.</param>
        /// <param name="properties">The item's properties.</param>
        /// <returns>The value of the specified item's property.</returns>
        public static object GetItemPropertyValue(object item, string field, PropertyDescriptorCollection properties)
        {
            // When the item is null or the field is empty, the item is returned unchanged. The
            // field must not be null, because its Length is read.
            if (item != null && field.Length > 0)
            {
                try
                {
                    // The property name is matched without regard to case.
                    PropertyDescriptor pdc = properties.Find(field, true);
                    if (pdc != null)
                        item = pdc.GetValue(item);
                }
                catch
                {
                }
            }

            return item;
        }

        /// <summary>
        /// Returns the value of the request property of the specified item.
        /// </summary>
        /// <param name="item">The item for which to return the display text.</param>
        /// <param name="field">A string that specifies the property name of the object whose value is requried for display purposes.</param>
        /// <param name="bindingManager">The <see cref="BindingManagerBase"/> used to retrieve the properties of the item.</param>
        /// <returns>The value of the specified item's property.</returns>
        public static object GetItemPropertyValue(object item, string field, BindingManagerBase bindingManager)
        {
            if (item != null && field.Length > 0)
            {
                try
                {
                    PropertyDescriptor pdc;

                    // Without a binding manager, the properties are taken from the item's own type
                    // descriptor.
                    if (bindingManager != null)
                    {
                        PropertyDescriptorCollection properties = bindingManager.GetItemProperties();
                        pdc = properties.Find(field, true);
                    }
                    else
                    {
                        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                        pdc = properties.Find(field, true);
                    }

                    if (pdc != null)
                        item = pdc.GetValue(item);
                }
                catch
                {
                }
            }

            return item;
        }

        /// <summary>
        /// Returns the <see cref="PropertyDescriptor"/> of the request property of the specified item.
        /// </summary>
        /// <param name="item">The item for which to return the display text.</param>
        /// <param name="field">A string that specifies the property name of the object whose value is requried for display purposes.</param>
        /// <param name="bindingManager">The <see cref="BindingManagerBase"/> used to retrieve the properties of the item.</param>
        /// <returns>The <see cref="PropertyDescriptor"/> of the specified item's property.</returns>
        internal static PropertyDescriptor GetItemPropertyDescriptor(object item, string field, BindingManagerBase bindingManager)
        {
            // Null is returned for a null item, an empty field, a property that is not found, or
            // any exception.
            if (item != null && field.Length > 0)
            {
                try
                {
                    PropertyDescriptor pdc;

                    if (bindingManager != null)
                        pdc = bindingManager.GetItemProperties().Find(field, true);
                    else
                        pdc = TypeDescriptor.GetProperties(item).Find(field, true);

                    return pdc;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the value for the specified property on the specified item using the <see cref="PropertyDescriptor"/> from the specified <see cref="CurrencyManager"/>.
        /// </summary>
        /// <param name="item">The item for which to set the property value.</param>
        /// <param name="field">The property to set.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="currencyManager">The <see cref="CurrencyManager"/> used to set the property.</param>
        public static void SetItemProperty(object item, string field, object value, CurrencyManager currencyManager)
        {
            // Nothing is set when the item is null or the field is empty. The field must not be
            // null.
            if (item != null && field.Length > 0)
            {
                try
                {
                    PropertyDescriptor pdc;

                    // The currency manager's properties are used when it is given, otherwise the
                    // item's own type descriptor is used.
                    if (currencyManager != null)
                        pdc = currencyManager.GetItemProperties().Find(field, true);
                    else
                        pdc = TypeDescriptor.GetProperties(item).Find(field, true);

                    // If no property is found, the resulting exception is swallowed by the catch
                    // below, so the call does nothing.
                    pdc.SetValue(item, value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Converts an enum to a <see cref="BindingList{T}"/> of <see cref="T:KeyValuePair{string,string}"/>, where the keys are the names of the enum members and the values are their descriptions.
        /// </summary>
        /// <param name="enumType">The <see cref="Type"/> of the enum.</param>
        /// <param name="addAll">A value indicating whether to add an item for all values.</param>
        /// <returns>
        /// A <see cref="BindingList{T}"/> of <see cref="T:KeyValuePair{string,string}"/>, where the keys are the names of the enum members and the values are their descriptions.
        /// </returns>
        public static BindingList<KeyValuePair<string, string>> EnumToList(Type enumType, bool addAll)
        {
            // The keys are member names, so a selected key can be turned back into the enum value
            // by parsing its name.
            BindingList<KeyValuePair<string, string>> items = new BindingList<KeyValuePair<string, string>>();

            // "All" is used as both key and text, and it is always the first entry.
            if (addAll)
                items.Add(new KeyValuePair<string, string>("All", "All"));

            // GetMembers returns all public members, including methods. Only members that carry a
            // DescriptionAttribute are kept, which in practice limits the list to the described
            // enum fields. The entries follow the order in which reflection returns the members.
            MemberInfo[] memberInfos = enumType.GetMembers();

            foreach (MemberInfo memberInfo in memberInfos)
            {
                object[] browsableAttributes = memberInfo.GetCustomAttributes(typeof(BrowsableAttribute), true);
                object[] descriptionAttributes = memberInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);

                // A member is hidden only by an explicit Browsable(false). Members without the
                // attribute are shown.
                if (browsableAttributes.Length == 0 || ((BrowsableAttribute)browsableAttributes[0]).Browsable)
                {
                    // Members without a description are left out, even when they are browsable.
                    if (descriptionAttributes.Length > 0)
                    {
                        string description = ((DescriptionAttribute)descriptionAttributes[0]).Description;
                        string key = memberInfo.Name;

                        items.Add(new KeyValuePair<string, string>(key, description));
                    }
                }
            }

            return items;
        }

        #endregion Public Static Methods.

        #region Private Classes.

        /// <summary>
        /// Tracks the event handlers subscribed to remove a <see cref="BalloonToolTip"/> bound to a <see cref="DataGridView"/>.
        /// </summary>
        class DataGridViewBalloonToolTipState
        {
            readonly BalloonToolTip balloonToolTip;
            readonly DataGridView dataGridView;
            readonly TabControl tabControl;

            /// <summary>
            /// Initializes a new instance of the <see cref="DataGridViewBalloonToolTipState"/> class with the specified <see cref="BalloonToolTip"/>, <see cref="DataGridView"/> and <see cref="TabControl"/>.
            /// </summary>
            /// <param name="balloonToolTip">The <see cref="BalloonToolTip"/>.</param>
            /// <param name="dataGridView">The <see cref="DataGridView"/> to which it is bound.</param>
            /// <param name="tabControl">The <see cref="TabControl"/> in which it is located.</param>
            internal DataGridViewBalloonToolTipState(BalloonToolTip balloonToolTip, DataGridView dataGridView, TabControl tabControl)
            {
                // The state keeps the references that the handlers need to unsubscribe themselves.
                this.balloonToolTip = balloonToolTip;
                this.dataGridView = dataGridView;
                this.tabControl = tabControl;
            }

            /// <summary>
            /// Handles the <see cref="DataGridView.CellEnter"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void dataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
            {
                 // Setting the tooltip text to null hides the balloon for this control.
                 balloonToolTip.SetToolTip(dataGridView, null);

                 dataGridView.CellBeginEdit -= dataGridView_CellBeginEdit;
                 dataGridView.CellEnter -= dataGridView_CellEnter;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }

            /// <summary>
            /// Handles the <see cref="DataGridView.CellBeginEdit"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
            {
                 balloonToolTip.SetToolTip(dataGridView, null);

                 dataGridView.CellBeginEdit -= dataGridView_CellBeginEdit;
                 dataGridView.CellEnter -= dataGridView_CellEnter;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }

            /// <summary>
            /// Handles the <see cref="TabControl.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void tabControl_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(dataGridView, null);

                 dataGridView.CellBeginEdit -= dataGridView_CellBeginEdit;
                 dataGridView.CellEnter -= dataGridView_CellEnter;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Tracks the event handlers subscribed to remove a <see cref="BalloonToolTip"/> bound to a <see cref="ComboBox"/>.
        /// </summary>
        class ComboBoxBalloonToolTipState
        {
            readonly BalloonToolTip balloonToolTip;
            readonly ComboBox comboBox;
            readonly TabControl tabControl;

            /// <summary>
            /// Initializes a new instance of the <see cref="ComboBoxBalloonToolTipState"/> class with the specified <see cref="BalloonToolTip"/>, <see cref="ComboBox"/> and <see cref="TabControl"/>.
            /// </summary>
            /// <param name="balloonToolTip">The <see cref="BalloonToolTip"/>.</param>
            /// <param name="comboBox">The <see cref="ComboBox"/> to which it is bound.</param>
            /// <param name="tabControl">The <see cref="TabControl"/> in which it is located.</param>
            internal ComboBoxBalloonToolTipState(BalloonToolTip balloonToolTip, ComboBox comboBox, TabControl tabControl)
            {
                this.balloonToolTip = balloonToolTip;
                this.comboBox = comboBox;
                this.tabControl = tabControl;
            }

            /// <summary>
            /// Handles the <see cref="ComboBox.DropDown"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void comboBox_DropDown(object sender, EventArgs e)
            {
                balloonToolTip.SetToolTip(comboBox, null);

                comboBox.DropDown -= comboBox_DropDown;
                if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }

            /// <summary>
            /// Handles the <see cref="TabControl.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void tabControl_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(comboBox, null);

                 comboBox.DropDown -= comboBox_DropDown;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Tracks the event handlers subscribed to remove a <see cref="BalloonToolTip"/> bound to a <see cref="Control"/>.
        /// </summary>
        class ControlBalloonToolTipState
        {
            readonly BalloonToolTip balloonToolTip;
            readonly Control control;
            readonly TabControl tabControl;

            /// <summary>
            /// Initializes a new instance of the <see cref="ControlBalloonToolTipState"/> class with the specified <see cref="BalloonToolTip"/> and <see cref="Control"/>.
            /// </summary>
            /// <param name="balloonToolTip">The <see cref="BalloonToolTip"/>.</param>
            /// <param name="control">The <see cref="Control"/> to which it is bound.</param>
            /// <param name="tabControl">The <see cref="TabControl"/> in which it is located.</param>
            internal ControlBalloonToolTipState(BalloonToolTip balloonToolTip, Control control, TabControl tabControl)
            {
                this.balloonToolTip = balloonToolTip;
                this.control = control;
                this.tabControl = tabControl;
            }

            /// <summary>
            /// Handles the <see cref="TabControl.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void tabControl_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(control, null);

                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Tracks the event handlers subscribed to remove a <see cref="BalloonToolTip"/> bound to an <see cref="ExtendedListView"/>.
        /// </summary>
        class ListViewBalloonToolTipState
        {
            readonly BalloonToolTip balloonToolTip;
            readonly ExtendedListView listView;
            readonly TabControl tabControl;

            /// <summary>
            /// Initializes a new instance of the <see cref="ListViewBalloonToolTipState"/> class with the specified <see cref="BalloonToolTip"/>, <see cref="ExtendedListView"/> and <see cref="TabControl"/>.
            /// </summary>
            /// <param name="balloonToolTip">The <see cref="BalloonToolTip"/>.</param>
            /// <param name="listView">The <see cref="ExtendedListView"/> to which it is bound.</param>
            /// <param name="tabControl">The <see cref="TabControl"/> in which it is located.</param>
            internal ListViewBalloonToolTipState(BalloonToolTip balloonToolTip, ExtendedListView listView, TabControl tabControl)
            {
                this.balloonToolTip = balloonToolTip;
                this.listView = listView;
                this.tabControl = tabControl;
            }

            /// <summary>
            /// Handles the <see cref="ExtendedListView.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void listView_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(listView, null);

                 listView.SelectedIndexChanged -= listView_SelectedIndexChanged;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }

            /// <summary>
            /// Handles the <see cref="TabControl.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void tabControl_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(listView, null);

                 listView.SelectedIndexChanged -= listView_SelectedIndexChanged;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Tracks the event handlers subscribed to remove a <see cref="BalloonToolTip"/> bound to a <see cref="UserControl"/>.
        /// </summary>
        class UserControlBalloonToolTipState
        {
            readonly BalloonToolTip balloonToolTip;
            readonly UserControl userControl;
            readonly TabControl tabControl;

            /// <summary>
            /// Initializes a new instance of the <see cref="UserControlBalloonToolTipState"/> class with the specified <see cref="BalloonToolTip"/> and <see cref="UserControl"/>.
            /// </summary>
            /// <param name="balloonToolTip">The <see cref="BalloonToolTip"/>.</param>
            /// <param name="userControl">The <see cref="UserControl"/> to which it is bound.</param>
            /// <param name="tabControl">The <see cref="TabControl"/> in which it is located.</param>
            internal UserControlBalloonToolTipState(BalloonToolTip balloonToolTip, UserControl userControl, TabControl tabControl)
            {
                this.balloonToolTip = balloonToolTip;
                this.userControl = userControl;
                this.tabControl = tabControl;
            }

            /// <summary>
            /// Handles the <see cref="Control.Click"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void userControl_Click(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(userControl, null);

                 userControl.Click -= userControl_Click;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }

            /// <summary>
            /// Handles the <see cref="TabControl.SelectedIndexChanged"/> event.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The event data.</param>
            public void tabControl_SelectedIndexChanged(object sender, EventArgs e)
            {
                 balloonToolTip.SetToolTip(userControl, null);

                 userControl.Click -= userControl_Click;
                 if (tabControl != null)
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;
            }
        }

        #endregion Private Classes.
    }
}
