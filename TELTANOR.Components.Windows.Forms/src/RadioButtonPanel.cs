/*
 * Treats the child RadioButtons as one choice whose value is the checked button's Tag, and can
 * two-way bind that choice to the ValueMember property of the current item of DataSource.
 * Source-to-buttons sync runs through DataBind, which is triggered by the ValueMember and
 * DataSource setters, the binding manager's CurrentChanged event and the source's PropertyChanged
 * event. Buttons-to-source sync runs through radioButton_CheckedChanged, which writes the checked
 * Tag, or null when nothing is checked, back through a property descriptor. The
 * areChangeHandlersSuspended flag is raised around those writes so the source's PropertyChanged
 * does not re-enter DataBind. After each sync, UpdateErrorWarningProviders shows the current
 * item's error and warning text for ValueMember on the panel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    public class RadioButtonPanel : Panel
    {
        /// <summary>
        /// Name of the property on the current item that holds the selected value. The
        /// PropertyChanged handler compares it to PropertyName ignoring case.
        /// </summary>
        private string valueMember;
        private object dataSource;
        private ExtendedErrorProvider errorProvider;
        private WarningProvider warningProvider;
        /// <summary>
        /// True only while the panel itself is writing a value. Only the PropertyChanged handler
        /// reads it; radioButton_CheckedChanged ignores it.
        /// </summary>
        private bool areChangeHandlersSuspended;

        /// <summary>
        /// Public name for the private selectedValueChanged delegate, which OnSelectedValueChanged
        /// raises.
        /// </summary>
        public event EventHandler SelectionChanged
        {
            add { selectedValueChanged += value; }
            remove { selectedValueChanged -= value; }
        }

        public event EventHandler SelectedRadioButtonChanged
        {
            add { selectedRadioButtonChanged += value; }
            remove { selectedRadioButtonChanged -= value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public object SelectedValue
        {
            get
            {
                // Returns the Tag of the first checked RadioButton in child order. Null means
                // either that no button is checked or that the checked button's Tag is null.
                foreach (var control in Controls)
                {
                    var button = control as RadioButton;
                    if (button != null && button.Checked)
                    {
                        return button.Tag;
                    }
                }

                return null;
            }
            set
            {
                // Checks the first button whose Tag equals value and relies on the radio group to
                // uncheck the others. A value that matches no Tag leaves the current selection as
                // it is.
                foreach (var control in Controls)
                {
                    var button = control as RadioButton;
                    if (button != null && button.Tag.Equals(value))
                    {
                        button.Checked = true;
                        break;
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RadioButton SelectedRadioButton
        {
            get
            {
                foreach (var control in Controls)
                {
                    var button = control as RadioButton;
                    if (button != null && button.Checked)
                    {
                        return button;
                    }
                }

                return null;
            }
            set
            {
                // When value is one of the child buttons, checks it and stops. When value is null,
                // unchecks every RadioButton. Any other value changes nothing.
                foreach (var control in Controls)
                {
                    var button = control as RadioButton;
                    if (button != null)
                    {
                        if (button == value)
                        {
                            button.Checked = true;
                            break;
                        }
                        if (value == null)
                        {
                            button.Checked = false;
                        }
                    }
                }
            }
        }

        [Category("Data")]
        [DefaultValue((string)null)]
        [Bindable(true)]
        public string ValueMember
        {
            get { return valueMember; }
            set
            {
                // Null is ignored, so ValueMember cannot be reset once set. A new name rebinds at
                // once when a source is present.
                if (value != null)
                {
                    valueMember = value;
                    if (dataSource != null)
                    {
                        DataBind();
                    }
                }
            }
        }

        [Category("Data")]
        [DefaultValue((string)null)]
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                // Reference comparison, so assigning the same instance again does nothing.
                if (dataSource != value)
                {
                    // Detaches from the old source's PropertyChanged event and its binding
                    // manager's CurrentChanged event, so the old source stops driving the panel.
                    var notifyPropertyChanged = dataSource as INotifyPropertyChanged;
                    if (notifyPropertyChanged != null)
                    {
                        notifyPropertyChanged.PropertyChanged -= notifyPropertyChanged_PropertyChanged;
                    }
                    if (dataSource != null && BindingContext != null)
                    {
                        BindingContext[dataSource].CurrentChanged -= bindingManager_CurrentChanged;
                    }

                    dataSource = value;

                    if (dataSource != null)
                    {
                        notifyPropertyChanged = dataSource as INotifyPropertyChanged;
                        if (notifyPropertyChanged != null)
                        {
                            notifyPropertyChanged.PropertyChanged += notifyPropertyChanged_PropertyChanged;
                        }
                        // Binding starts only when both the source and the member are set. Because
                        // each setter calls DataBind when the other is already present, they can
                        // be assigned in either order.
                        if (!string.IsNullOrEmpty(valueMember))
                        {
                            DataBind();
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExtendedErrorProvider ErrorProvider
        {
            get { return errorProvider; }
            set { errorProvider = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public WarningProvider WarningProvider
        {
            get { return warningProvider; }
            set { warningProvider = value; }
        }

        private event EventHandler selectedValueChanged;

        protected virtual void OnSelectedValueChanged(EventArgs e)
        {
            if (selectedValueChanged != null)
            {
                selectedValueChanged(this, e);
            }
        }

        private event EventHandler selectedRadioButtonChanged;

        protected virtual void OnSelectedRadioButtonChanged(EventArgs e)
        {
            if (selectedRadioButtonChanged != null)
            {
                selectedRadioButtonChanged(this, e);
            }
        }

        /// <summary>
        /// Pushes the source value into the buttons. Removing CurrentChanged before adding it keeps
        /// exactly one subscription across repeated calls.
        /// </summary>
        private void DataBind()
        {
            var bindingManager = BindingContext[dataSource];
            bindingManager.CurrentChanged -= bindingManager_CurrentChanged;
            bindingManager.CurrentChanged += bindingManager_CurrentChanged;

            // Position -1 means the manager has no current item, so nothing is selected or
            // refreshed.
            if (!bindingManager.IsBindingSuspended &&
                bindingManager.Position > -1)
            {
                var currentValue = DataBindingHelpers.GetItemPropertyValue(bindingManager.Current, valueMember, bindingManager);
                foreach (var control in Controls)
                {
                    var button = control as RadioButton;
                    // A null current value unchecks every button. Otherwise the first button whose
                    // Tag equals the value is checked and the loop stops.
                    if (currentValue == null)
                    {
                        if (button != null)
                        {
                            button.Checked = false;
                        }
                    }
                    else if (button != null && button.Tag.Equals(currentValue))
                    {
                        // Checking the button raises CheckedChanged, which writes the same Tag
                        // back to the source; the flag keeps the resulting PropertyChanged from
                        // re-running DataBind.
                        areChangeHandlersSuspended = true;
                        button.Checked = true;
                        areChangeHandlersSuspended = false;

                        break;
                    }
                }

                // Runs even when no Tag matched, so the messages follow the current item.
                UpdateErrorWarningProviders();
            }
        }

        /// <summary>
        /// For each provider that is set, subscribes once to its DataBinding event (remove, then
        /// add) and shows the message that the current item reports for ValueMember. If the item
        /// does not implement the interface, that provider's previous message for the panel stays.
        /// </summary>
        private void UpdateErrorWarningProviders()
        {
            var bindingManager = BindingContext[dataSource];

            if (errorProvider != null)
            {
                errorProvider.DataBinding -= errorProvider_DataBinding;
                errorProvider.DataBinding += errorProvider_DataBinding;

                var dataErrorInfo = bindingManager.Current as IDataErrorInfo;
                if (dataErrorInfo != null)
                {
                    errorProvider.SetError(this, dataErrorInfo[valueMember]);
                }
            }

            if (warningProvider != null)
            {
                warningProvider.DataBinding -= warningProvider_DataBinding;
                warningProvider.DataBinding += warningProvider_DataBinding;

                var dataWarningInfo = bindingManager.Current as TELTANOR.Components.Data.IDataWarningInfo;
                if (dataWarningInfo != null)
                {
                    warningProvider.SetError(this, dataWarningInfo[valueMember]);
                }
            }
        }

        /// <summary>
        /// Moving to another item in the list rebinds the buttons to that item's value.
        /// </summary>
        private void bindingManager_CurrentChanged(object sender, EventArgs e)
        {
            DataBind();
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires twice per switch, once for the button unchecked and once for
            // the button checked, so both events fire twice, with or without a data source.
            OnSelectedRadioButtonChanged(EventArgs.Empty);
            OnSelectedValueChanged(EventArgs.Empty);
            if (dataSource != null)
            {
                var button = sender as RadioButton;

                var bindingManager = BindingContext[dataSource];
                // The checked button writes its Tag to ValueMember on the current item. For
                // example, after a switch from Tag 1 to Tag 2 the item holds 2.
                if (button.Checked)
                {

                    var propertyDescriptor = DataBindingHelpers.GetItemPropertyDescriptor(bindingManager.Current, valueMember, bindingManager);
                    if (propertyDescriptor != null)
                    {
                        // Suppresses the PropertyChanged echo of this write, which would otherwise
                        // call DataBind during the check change.
                        areChangeHandlersSuspended = true;
                        propertyDescriptor.SetValue(bindingManager.Current, button.Tag);
                        areChangeHandlersSuspended = false;

                        UpdateErrorWarningProviders();
                    }
                }
                else
                {
                    // An unchecked button writes null only when no RadioButton is still checked,
                    // for example after SelectedRadioButton is set to null. During a switch the
                    // other button is checked, so nothing is written.
                    var hasSomethingChecked = false;
                    foreach (var control in Controls)
                    {
                        var control2 = control as RadioButton;
                        if (control2 != null && control2.Checked)
                        {
                            hasSomethingChecked = true;
                            break;
                        }
                    }
                    if (!hasSomethingChecked)
                    {
                        var propertyDescriptor = DataBindingHelpers.GetItemPropertyDescriptor(bindingManager.Current, valueMember, bindingManager);
                        if (propertyDescriptor != null)
                        {
                            areChangeHandlersSuspended = true;
                            propertyDescriptor.SetValue(bindingManager.Current, null);
                            areChangeHandlersSuspended = false;

                            UpdateErrorWarningProviders();
                        }
                    }
                }
            }
        }

        private void notifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared ignoring case; a null or empty PropertyName from the source
            // means every property changed.
            if (!areChangeHandlersSuspended && !string.IsNullOrEmpty(valueMember) &&
                (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals(valueMember, StringComparison.InvariantCultureIgnoreCase)))
            {
                DataBind();
            }
        }

        /// <summary>
        /// The provider's DataBinding event re-applies the panel's message.
        /// </summary>
        private void errorProvider_DataBinding(object sender, EventArgs e)
        {
            UpdateErrorWarningProviders();
        }

        private void warningProvider_DataBinding(object sender, EventArgs e)
        {
            UpdateErrorWarningProviders();
        }

        /// <summary>
        /// Child RadioButtons are connected to the write-back path only here, as each one is added
        /// to Controls.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            var radioButton = e.Control as RadioButton;
            if (radioButton != null)
            {
                radioButton.CheckedChanged += radioButton_CheckedChanged;
            }
        }
    }
}
