using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    /// Automatically add mnemonics to controls in a <see cref="Form"/>.
    /// Controls already having mnemonics will not be changed.
    /// </summary>
    /// <remarks>
    /// The priority that mnemonics are dynamically added is with
    /// controls with the lower tab index going first.
    /// </remarks>
    [ProvideProperty("UseAutoMnemonics", typeof(Control))]
    [ProvideProperty("ExcludeAutoMnemonics", typeof(Control))]
    [ToolboxBitmap(typeof(ControlMnemonicProvider), "Resources.MnemonicProvider.bmp")]
    [ToolboxItemFilter("System.Windows.Forms")]
    public sealed class ControlMnemonicProvider : MnemonicProvider, IExtenderProvider, ISupportInitialize
    {
        #region Events

        //ceating event manually to avoid getting event designer properties
        //and events in the property grid
        private event EventHandler applyMnemonics;

        #endregion

        #region Event Delegates

        /// <summary>
        /// Raised just before the mnemonics are processed. This allows for you to do your
        /// mnemonic pre-processing "hack stuff" here, such as swapping button
        /// positions, if necessary.
        /// </summary>
        public event EventHandler ApplyMnemonics
        {
            add { applyMnemonics += value; }
            remove { applyMnemonics -= value; }
        }

        #endregion

        #region private delegate methods

        ///<summary>
        /// Raises the <see cref="ApplyMnemonics"/> event.
        ///</summary>
        private void OnApplyMnemonics(EventArgs e)
        {
            if (applyMnemonics != null)
                applyMnemonics(this, e);
        }

        #endregion

        #region IExtenderProvider

        public bool CanExtend(object extendee)
        {
            return extendee is Control;
        }

        #endregion

        #region ISupportInitialize

        public void BeginInit()
        {
            // BeginInit and EndInit must be paired; a nested BeginInit throws.
            if (isInitializing)
                throw new InvalidOperationException("BeginInit() has already been called without an EndInit().");

            isInitializing = true;
        }

        public void EndInit()
        {
            isInitializing = false;
            // only if they add the property to the control after the
            // AutoMnemonicProvider is definitely initialized
            if (parentControl != null && !DesignMode)
                Apply();
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Keys are controls excluded from automatic mnemonics; values are unused.
        /// </summary>
        private Hashtable excludedControls = new Hashtable();
        private TabIndexComparer tabIndexComparer = new TabIndexComparer();

        private Control parentControl;
        private bool isInitializing;

        /// <summary>
        /// Maps a mnemonic char to a Hashtable whose keys are the TabPages using that char, so one
        /// letter may be reused on sibling tab pages.
        /// </summary>
        private Hashtable dynamicTabPageMnemonics = new Hashtable();

        /// <summary>
        /// Maps each control given a dynamic mnemonic to the char that was added to its text.
        /// </summary>
        private Hashtable dynamicMnemonicControls = new Hashtable();

        #endregion

        #region Public Constructors

        ///<summary>
        /// Creates a new instance of <see cref="ControlMnemonicProvider"/>.
        ///</summary>
        public ControlMnemonicProvider()
        {
        }

        ///<summary>
        /// Creates a new instance of <see cref="ControlMnemonicProvider"/>.
        ///</summary>
        public ControlMnemonicProvider(IContainer container)
        {
            container.Add(this);
        }

        #endregion

        #region Private Methods

        #region IsLabelWithMnemonic

        /// <summary>
        /// Returns whether the control is a label which is 
        /// not a link label and is using a mnemonic.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private static bool IsLabelWithMnemonic(Control control)
        {
            var label = control as Label;
            if ((label == null) || (label is LinkLabel))
                return false;

            return label.UseMnemonic;
        }

        #endregion

        #region GetExistingMnemonics

        /// <summary>
        /// Gets any keys that have a particular mnemonic character
        /// based on a control's text. The key is char representing
        /// the mnemonic and the value is the respective control 
        /// </summary>
        /// <param name="parentControl">The control we'll be getting mnemonics for.</param>
        private void GetExistingMnemonics(Control parentControl)
        {
            foreach (Control control in parentControl.Controls)
            {
                // Any ButtonBase counts, but a label only if UseMnemonic is on; a LinkLabel that
                // passes this check is also recorded.
                if (control is ButtonBase || (control is Label && ((Label) control).UseMnemonic))
                {
                    // recursively obtain key mnemonic keys that already exist
                    int mnemonicIndex = control.Text.IndexOf('&');

                    if ((mnemonicIndex != -1) // & exists
                        && (mnemonicIndex < control.Text.Length - 1) // & isn't the last char
                        )
                    {
                        char mnemonicKey = char.ToLower(control.Text[mnemonicIndex + 1]);

                        // The first control to use a key keeps it in the table; later duplicates
                        // are ignored rather than throwing.
                        if ((mnemonicKey != '&') // && isn't a literal & sign
                            && !ExistingMnemonics.Contains(mnemonicKey)
                            )
                        {
                            ExistingMnemonics.Add(mnemonicKey, control);
                        }
                    }
                }

                // Recurses into every child whether or not the control itself qualified, so nested
                // panels and tab pages are covered.
                GetExistingMnemonics(control);
            }
        }

        #endregion

        #region Apply

        /// <summary>
        /// Applies the mnemonics to the collection of <see cref="Control"/>.
        /// </summary>
        private void Apply(Control parentControl)
        {
            var itemList = new Control[parentControl.Controls.Count];
            parentControl.Controls.CopyTo(itemList, 0);
            // Sorted by tab index so controls earlier in tab order get first choice of letters, as
            // the class remarks state.
            Array.Sort(itemList, tabIndexComparer);

            foreach (Control control in itemList)
            {
                // Controls that already own a mnemonic are skipped, so existing shortcuts are
                // never changed.
                if (!excludedControls.ContainsKey(control)
                    && !ExistingMnemonics.ContainsValue(control)
                    )
                {
                    // control isn't excluded
                    if (
                        (control is ButtonBase
                         && (control.Text != "OK")
                         && (control.Text != "Cancel")
                        )
                        || (IsLabelWithMnemonic(control))
                        )
                    {
                        // label that doesn't use mnemonics, or button
                        // but not OK or Cancel
                        for (int iLetter = 0; iLetter < control.Text.Length; iLetter++)
                        {
                            // enumerate all letters in the control's text
                            // and get the first alphanumeric char that does not exist as a
                            // mnemonic yet to turn into a mnemonic. I.e. first check
                            // F in "File", then i, then l, then e
                            char mnemonic = char.ToLower(control.Text[iLetter]);
                            // A letter taken by an existing or earlier dynamic mnemonic falls to
                            // the tab-page check below, which may still reuse it.
                            if (
                                // this mnemonic does not exist
                                (!ExistingMnemonics.Contains(mnemonic))
                                // and is alphanumeric and is not currently used as a  mnemonic on a different control
                                && (char.IsLetterOrDigit(mnemonic) && (!DynamicMnemonics.Contains(mnemonic)))
                                )
                            {
                                // hooray, found a usable mnemonic!
                                control.Text = control.Text.Insert(iLetter, "&");
                                dynamicMnemonicControls[control] = mnemonic;
                                // The tab page is recorded so a later control on a sibling tab
                                // page can reuse this same letter.
                                TabPage controlTabPage = FindParentTabPage(control);
                                if (controlTabPage != null)
                                {
                                    var tabPageMnemonics = new Hashtable();
                                    tabPageMnemonics.Add(controlTabPage, null);
                                    // Add throws if this char already has an entry; reuse on
                                    // further pages goes through the else branch instead.
                                    dynamicTabPageMnemonics.Add(mnemonic, tabPageMnemonics);
                                }
                                DynamicMnemonics.Add(mnemonic, null);
                                break;
                            }
                            else
                            {
                                // if it's a tab page, we need to suppert the same character being
                                // in both pages...however they can't be nested within each other.
                                TabPage controlTabPage = FindParentTabPage(control);
                                if (controlTabPage != null)
                                {
                                    var charTabCombos = dynamicTabPageMnemonics[mnemonic] as Hashtable;
                                    if ((charTabCombos != null) && !charTabCombos.Contains(controlTabPage))
                                    {
                                        // check each one to make sure they're not nested
                                        Control thisControlsParent = controlTabPage.Parent;
                                        bool bBroke = false;
                                        // The letter is reused only when the new page shares a
                                        // TabControl with a page already holding it; pages on
                                        // other parents are treated as possibly nested.
                                        foreach (TabPage tabPage in charTabCombos.Keys)
                                        {
                                            TabPage tp = tabPage;
                                            Control tpParent = tp.Parent;
                                            if (tpParent == thisControlsParent)
                                            {
                                                // yes, they can have the same mnemonics because they're not nested
                                                control.Text = control.Text.Insert(iLetter, "&");
                                                // The shared letter is added only to the page table,
                                                // not DynamicMnemonics; ClearDynamicMnemonics
                                                // removes it through the control record.
                                                dynamicMnemonicControls[control] = mnemonic;
                                                charTabCombos.Add(controlTabPage, null);
                                                bBroke = true;
                                                break;
                                            }
                                        }
                                        if (bBroke)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // recursively call down tree
                Apply(control);
            }
        }

        #region FindParentTabPage

        /// <summary>
        /// Goes up until finds found or no control
        /// </summary>
        private TabPage FindParentTabPage(Control control)
        {
            // Returns the nearest enclosing TabPage, or null when the top of the tree is reached.
            if (control.Parent == null)
                return null;
            if (control.Parent is TabPage)
                return (TabPage) control.Parent;
            return FindParentTabPage(control.Parent);
        }

        #endregion

        #endregion

        #region ClearDynamicMnemonics

        /// <summary>
        /// Clears the dynamically added mnemonics.
        /// </summary>
        private void ClearDynamicMnemonics(Control parentControl)
        {
            foreach (Control control in parentControl.Controls)
            {
                if (dynamicMnemonicControls.ContainsKey(control))
                {
                    char ch = (char) dynamicMnemonicControls[control];
                    // The lower-cased text is used only to find the position; removing one char at
                    // that index drops the & from the original text. Only controls given a dynamic
                    // mnemonic are changed, and only for the char they were given.
                    int eIndex = control.Text.ToLower().IndexOf("&" + ch);
                    if (eIndex > -1)
                        control.Text = control.Text.Remove(eIndex, 1);
                }
                ClearDynamicMnemonics(control);
            }
        }

        #endregion

        #endregion

        #region Public Properties

        #region ExcludeAutoMnemonics

        /// <summary>
        /// Sets whether a specified <see cref="Control"/>'s mnemonics will be automatically
        /// set.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="excludeAutoMnemonics"></param>
        public void SetExcludeAutoMnemonics(Control control, bool excludeAutoMnemonics)
        {
            if (excludeAutoMnemonics)
            {
                // Exclusion reaches the control and all the controls nested in it.
                if (!excludedControls.ContainsKey(control))
                {
                    // if the control isn't already included, include it and its child controls
                    excludedControls.Add(control, null);
                }
                foreach (Control childControl in control.Controls)
                {
                    SetExcludeAutoMnemonics(childControl, true);
                }
            }
            else
            {
                // remove the control and its child controls from the excluded hashtable
                excludedControls.Remove(control);
                foreach (Control childControl in control.Controls)
                {
                    SetExcludeAutoMnemonics(childControl, false);
                }
            }
        }

        /// <summary>
        /// Gets whether a specified <see cref="Control"/>'s mnemonics will be automatically
        /// set.
        /// </summary>
        [DefaultValue(false)]
        [Description(
            "Indicates whether to exclude the specified control and all child controls from automatic mnemonics.")]
        [Category("Behavior")]
        public bool GetExcludeAutoMnemonics(Control control)
        {
            return excludedControls.Contains(control);
        }

        #endregion

        #region UseAutoMnemonics

        /// <summary>
        /// Sets whether a specified <see cref="Control"/>'s mnemonics will automatically
        /// be applied.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="useAutoMnemonics"></param>
        public void SetUseAutoMnemonics(Control control, bool useAutoMnemonics)
        {
            if (useAutoMnemonics)
            {
                // Only one parent is tracked; setting it on another control replaces the previous
                // one without clearing its mnemonics.
                parentControl = control;
                if (!isInitializing && !DesignMode)
                    Apply();
            }
            else
            {
                // only clear mnemonics if it's added after the component is initialized...
                // otherwise it'll clear them before they're added
                if (!isInitializing && !DesignMode && parentControl != null)
                    ClearDynamicMnemonics();
                parentControl = null;
            }
        }

        /// <summary>
        /// Gets whether a specified <see cref="Control"/>'s mnemonics will automatically
        /// be applied.
        /// </summary>
        /// <param name="control"></param>
        [Description("Indicates whether to automatically apply mnemonics to the control and all child controls.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        public bool GetUseAutoMnemonics(Control control)
        {
            // True only for the single control last given UseAutoMnemonics.
            return (parentControl == control);
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// Processes mnemonic keys that already exist in a form as well as all child controls
        /// that are buttons and labels using mnemonic keys.
        /// </summary>
        protected override void GetExistingMnemonics()
        {
            GetExistingMnemonics(parentControl);
        }

        /// <summary>
        /// Goes through each control in the control's collection and modifies
        /// the text to add a mnemonic key.
        /// </summary>
        protected override void Apply()
        {
            // The event runs before existing mnemonics are collected, so handlers can change texts
            // or layout and have that taken into account.
            OnApplyMnemonics(EventArgs.Empty);
            GetExistingMnemonics(parentControl);
            Apply(parentControl);
        }

        #endregion

        #region Public Methods

        ///<summary>
        /// Reverses the mnemonics added dynamically.
        ///</summary>
        protected override void ClearDynamicMnemonics()
        {
            ClearDynamicMnemonics(parentControl);
            // The per-tab-page table and control records are cleared along with the chars.
            DynamicMnemonics.Clear();
            dynamicTabPageMnemonics.Clear();
            dynamicMnemonicControls.Clear();
        }

        #endregion
    }
}
