/*
 * An ExtendedErrorProvider that shows per-control messages from IDataWarningInfo. It finds the
 * binding manager for DataSource and DataMember through ContainerControl's BindingContext, so
 * ContainerControl must be set before either property. Changes to the current item, item changes
 * and changes to the bindings collection all lead to HandleCurrentChanged, which sets each bound
 * control's message. BindingComplete refreshes only the completed binding's control. A reset that
 * leaves the list empty clears every bound control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    [ToolboxBitmap(typeof(WarningProvider), "Resources.WarningProvider.bmp")]
    public class WarningProvider : ExtendedErrorProvider
    {
        private object dataSource;
        private string dataMember;

        public WarningProvider() : base() { InitializeComponent(); }
        public WarningProvider(System.ComponentModel.IContainer container) : base(container) { InitializeComponent(); }
        public WarningProvider(ContainerControl containerControl) : base(containerControl) { InitializeComponent(); }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                // Assigning null stores it without a refresh. A new non-null source wires events
                // and refreshes at once.
                if (dataSource != value)
                {
                    dataSource = value;
                    if (dataSource != null)
                    {
                        WireEvents();
                        UpdateBinding();
                    }
                }
            }
        }

        public string DataMember
        {
            get { return dataMember; }
            set
            {
                if (dataMember != value)
                {
                    dataMember = value;
                    // A refresh needs both a DataMember and a DataSource. A null member is stored
                    // silently.
                    if (dataMember != null && dataSource != null)
                    {
                        WireEvents();
                        UpdateBinding();
                    }
                }
            }
        }

        /// <summary>
        /// Redeclared so that the ShouldSerializeIcon convention can keep the icon loaded in
        /// InitializeComponent out of designer-generated code.
        /// </summary>
        public new Icon Icon
        {
            get { return base.Icon; }
            set { base.Icon = value; }
        }

        private bool ShouldSerializeIcon()
        {
            return (false);
        }

        /// <summary>
        /// Public entry point for a manual refresh from the current item.
        /// </summary>
        public void UpdateBinding()
        {
            HandleCurrentChanged();
        }

        private void HandleCurrentChanged()
        {
            var bindingManager = ContainerControl.BindingContext[dataSource, dataMember];

            if (bindingManager.Position > -1)
            {
                // The interface that IValidatableObject extends; 005 declares one of the same name.
                var currentInfo = bindingManager.Current as TELTANOR.Components.Data.IDataWarningInfo;

                // Sets, on each binding's control, the warning for its bound field. If the current
                // item does not implement the interface, the existing messages stay.
                if (currentInfo != null && bindingManager.Count > 0)
                {
                    foreach (Binding binding in bindingManager.Bindings)
                    {
                        var warning = currentInfo[binding.BindingMemberInfo.BindingField];
                        SetError(binding.Control, warning);
                    }
                }
            }
        }

        private void WireEvents()
        {
            var bindingManager = ContainerControl.BindingContext[dataSource, dataMember];
            bindingManager.CurrentChanged += bindingManager_CurrentChanged;
            bindingManager.BindingComplete += bindingManager_BindingComplete;

            var currencyManager = bindingManager as CurrencyManager;
            if (currencyManager != null)
            {
                currencyManager.ItemChanged += currencyManager_ItemChanged;
                currencyManager.Bindings.CollectionChanged += currencyManager_Bindings_CollectionChanged;
            }
        }

        private void bindingManager_CurrentChanged(object sender, EventArgs e)
        {
            HandleCurrentChanged();
        }

        /// <summary>
        /// Refreshes only the control whose binding completed. Unlike HandleCurrentChanged, a
        /// current item without IDataWarningInfo clears the message, because a null warning becomes
        /// "".
        /// </summary>
        private void bindingManager_BindingComplete(object sender, BindingCompleteEventArgs e)
        {
            if (e.Binding != null && e.Binding.Control != null)
            {
                var bindingManager = ContainerControl.BindingContext[dataSource, dataMember];
                if (bindingManager.Position > -1)
                {
                    var currentInfo = bindingManager.Current as TELTANOR.Components.Data.IDataWarningInfo;
                    var warning = currentInfo != null ? currentInfo[e.Binding.BindingMemberInfo.BindingField] : null;
                    SetError(e.Binding.Control, warning ?? string.Empty);
                }
            }
        }

        private void currencyManager_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            var bindingManager = ContainerControl.BindingContext[dataSource, dataMember];
            // Index -1 with Count 0 means the list was reset to empty. There is no current item to
            // ask, so the message on every bound control is cleared.
            if (e.Index == -1 && bindingManager.Count == 0)
            {
                for (int t = 0; t < bindingManager.Bindings.Count; t++)
                {
                    if (bindingManager.Bindings[t].Control != null)
                    {
                        SetError(bindingManager.Bindings[t].Control, null);
                    }
                }
                return;
            }
            // Any other item change triggers a full refresh.
            bindingManager_CurrentChanged(sender, e);
        }

        private void currencyManager_Bindings_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            // Added or removed bindings are refreshed so they show the current warning.
            bindingManager_CurrentChanged(sender, e);
        }

        /// <summary>
        /// Each constructor calls this to load the icon from resources between BeginInit and
        /// EndInit.
        /// </summary>
        void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(WarningProvider));
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
    }
}
