using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    ///   Implement an autocomplete textbox with validation support.
    /// </summary>
    public class LookupTextBox : TextBox
    {
        #region Private Fields

        private IAsyncLookupList dataSource;
        private string displayMember;
        private Collection<object> exactMatches;
        private readonly object syncRoot = new object();
        private LookupUserControl parentLookupControl;
        private Dictionary<string, object> businessObjects;
        private volatile bool hasAlreadyShownAutoComplete;

        #endregion

        /// <summary>
        ///   Get or set the underlying data source, which is used to fill dropdown and validate contents against
        ///   current display member.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
         DefaultValue((string) null), Browsable(false)]
        public IAsyncLookupList DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != value)
                {
                    // MatchesAvailable feeds the completion cache and Refreshed clears it.
                    dataSource = value;
                    if (dataSource != null)
                    {
                        dataSource.MatchesAvailable += dataSource_MatchesAvailable;
                        dataSource.Refreshed += dataSource_Refreshed;
                    }
                }
            }
        }

        /// <summary>
        ///   Get or set the custom display name to use when displaying a new list of objects in the autocomplete
        ///   drop-down.
        /// </summary>
        [DefaultValue((string) null), Description("The name of the property to display as text.")]
        public string DisplayMember
        {
            get { return displayMember; }
            set { displayMember = value; }
        }

        /// <summary>
        ///   Get the <see langword="ObservableCollection" /> of possible matches, given the current value.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     You may need to use this if you have multiple matches from a text entry. It could be used to 
        ///     provide a custom interface for selecting between two exact matches.
        ///   </para>
        /// </remarks>
        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public Collection<object> ExactMatches
        {
            get
            {
                // Cache exact matches, since this could probably be a little expensive if called repeatedly.
                if (exactMatches == null)
                {
                    // The property is looked up on the first match's type, so Matches must hold at
                    // least one record; OnValidating checks Count first. Names are compared to
                    // Text with ==, an ordinal, case-sensitive test, so "smith" is not an exact
                    // match for "Smith".
                    var type = dataSource.Matches[0].GetType();
                    var properties = TypeDescriptor.GetProperties(type);
                    var property = properties.Find(displayMember, true);
                    exactMatches = new Collection<object>();
                    foreach (var item in dataSource.Matches)
                    {
                        var name = (string) property.GetValue(item);
                        if (name == Text) exactMatches.Add(item);
                    }
                }
                // Return cache.
                return exactMatches;
            }
        }

        /// <summary>
        ///   Get or set the parent lookup control that owns this object.
        /// </summary>
        internal LookupUserControl ParentLookupControl
        {
            get { return parentLookupControl; }
            set { parentLookupControl = value; }
        }

        /// <summary>
        ///   Custom sort business collection for specified text box.
        /// </summary>
        private void CacheNames(IBindingList matches)
        {
            // This runs on the thread that raises MatchesAvailable while GetMatch runs on the UI
            // thread, so both lock syncRoot. The cache is rebuilt from scratch for each result
            // set.
            lock (syncRoot)
            {
                if (businessObjects == null)
                {
                    businessObjects = new Dictionary<string, object>();
                }
                else
                {
                    businessObjects.Clear();
                }
                foreach (var entity in matches)
                {
                    var properties = TypeDescriptor.GetProperties(entity);
                    var property = properties.Find(displayMember, true);
                    var name = (string) property.GetValue(entity);
                    // Records sharing a display name keep only the first one; the others cannot be
                    // reached through completion.
                    if (!businessObjects.ContainsKey(name))
                        businessObjects.Add(name, entity);
                }
            }
        }

        /// <summary>
        ///   Get a matching key from the sorted array of objects in the business collection.
        /// </summary>
        private string GetMatch(string keywords)
        {
            lock (syncRoot)
            {
                if (businessObjects == null) return null;
                // Returns the first key the dictionary yields that starts with the keywords,
                // ignoring case. Null when the cache is cleared or nothing matches.
                foreach (var name in businessObjects.Keys)
                {
                    if (name.StartsWith(keywords, StringComparison.CurrentCultureIgnoreCase))
                        return name;
                }
            }
            return null;
        }

        /// <summary>
        ///   Get the filled autocomplete text. This function is thread safe.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     This text may be a modified version of the passed text, if the passed text is matched against one 
        ///     or more indexed values. Please not that we only populate the text box with the autocompleted
        ///     text if it is the same prefixed text, and only when the control has focus.
        ///   </para>
        /// </remarks>
        private delegate bool ShowAutoCompleteDelegate(string text);

        private bool ShowAutoComplete(string text)
        {
            // Called from the data source callback as well as from key presses. Invoke runs it on
            // the UI thread and passes the result back.
            if (InvokeRequired)
            {
                var del = new ShowAutoCompleteDelegate(ShowAutoComplete);
                return (bool) Invoke(del, text);
            }
            // Completion happens only while this box has focus or is a grid's editing control, so
            // a late result does not rewrite text the user has left.
            if (Focused || parentLookupControl.EditingControlDataGridView != null)
            {
                // The flag limits completion to once per typed character; OnKeyPress clears it.
                if (!hasAlreadyShownAutoComplete)
                {
                    var autoCompleteText = GetMatch(text);
                    if (autoCompleteText != null)
                    {
                        // Store the autoselect string to the text attribute, select the typed text and append 
                        // the selection with the old text.
                        var start = Text.Substring(0, SelectionStart).Length;
                        if ((Text.Length - SelectionLength < text.Length)) start++;
                        var length = autoCompleteText.Length - Text.Substring(0, SelectionStart).Length + 1;
                        Text = autoCompleteText;
                        SelectionStart = start;
                        SelectionLength = length;
                        // Indicate the we have filled in autocomplete text.
                        hasAlreadyShownAutoComplete = true;
                        // Returning true makes OnKeyPress mark the key handled, since the typed
                        // character is already part of the completed text.
                        return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        ///   Updates the auto complete source with the provided list of matches, and displays the first match, using 
        ///   the callback thread.
        /// </summary>
        private void dataSource_MatchesAvailable(object sender, MatchesAvailableEventArgs e)
        {
            // Runs on the callback thread. CacheNames takes the lock and ShowAutoComplete marshals
            // itself to the UI thread.
            CacheNames(e.Matches);
            ShowAutoComplete(Text);
        }


        /// <summary>
        ///   Clear cache after all records have been refreshed.
        /// </summary>
        private void dataSource_Refreshed(object sender, EventArgs e)
        {
            // Dropping the cache stops completion from offering names from before the refresh
            // until new matches arrive. Validation then runs again so the styling reflects the
            // refreshed data.
            lock (syncRoot)
            {
                businessObjects = null;
            }
            // Re-validate the textbox so that old refreshed row will be cleaned up.
            var args = new CancelEventArgs();
            OnValidating(args);
        }

        /// <summary>
        ///   Editing has started on the underlying control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Any key means the text is being edited, so the underline, red or gray styling from
            // validation is cleared.
            if (Font.Style != FontStyle.Regular)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                Font = new Font(Font, FontStyle.Regular);
            }
            if (ForeColor != SystemColors.ControlText)
                ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        ///   Handles key press events and calls autocomplete when a letter is pressed.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control characters such as Backspace skip completion.
            if (!char.IsControl(e.KeyChar))
            {
                // Clear the auto-complete text indicator.
                hasAlreadyShownAutoComplete = false;

                // Get the new text, as it is before the key is placed into the file.
                var text = Text.Substring(0, SelectionStart) + e.KeyChar;

                // If the length is less than the minimum that we can search, don't bother.
                if (text.Length >= 3)
                {
                    // Only fill the matches if the names are not already cached.
                    if ((text.Length == 3) || dataSource.Matches == null)
                    {
                        // A query is sent only on reaching exactly three characters, or when no
                        // results exist. Longer prefixes are completed from the cached
                        // three-character StartsWith results, so typing "smi" queries and "smit"
                        // reuses them. A failure is shown in a message box and the key still goes
                        // through.
                        try
                        {
                            dataSource.FillMatchesAsync(text, KeywordSearchType.StartsWith);
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(
                                exception.Message,
                                Application.ProductName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }

                    // Get the new text based on the sorted list of existing names during validation.
                    if (ShowAutoComplete(text)) e.Handled = true;
                }
            }
            // Always pass events onto parent control.
            base.OnKeyPress(e);
        }

        /// <summary>
        ///   The control was just focused, so clean up any attempt at validation. Validation only needs to happen when
        ///   the user first focuses the control.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Entering clears validation styling; OnValidating sets it again when focus leaves.
            Font = new Font(Font, FontStyle.Regular);
            ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        ///   Raises the validated event.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     Forces the OnValidated event to be called. This can be invoked programmatically, since it is protected
        ///     by the .NET Framework.
        ///   </para>
        /// </remarks>
        public void Validate()
        {
            // Raises Validated directly, without Validating, so no styling is recomputed.
            OnValidated(EventArgs.Empty);
        }

        /// <summary>
        ///   Trigger the once-per-caret-entry validation event.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            // Styling states: underline with normal color means a value is resolved. Red means no
            // match, or several matches with none named exactly like Text. Gray means several
            // records share exactly this name. Nothing is checked when a value is already selected
            // or the box is editing in a grid; it is then shown as resolved. Empty text leaves the
            // style unchanged.
            if ((parentLookupControl.SelectedValue == null) &&
                (parentLookupControl.EditingControlDataGridView == null))
            {
                if (Text.Length > 0 && dataSource != null)
                {
                    // Locks the shared data source object. When no results exist yet, they are
                    // fetched synchronously with the current text.
                    lock (dataSource)
                    {
                        if (dataSource.Matches == null)
                        {
                            try
                            {
                                dataSource.FillMatches(Text, KeywordSearchType.StartsWith);
                            }
                            catch (Exception exception)
                            {
                                MessageBox.Show(
                                    exception.Message,
                                    Application.ProductName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            }
                        }
                        // If there actually are autocomplete results in the text box.
                        if (dataSource.Matches != null && dataSource.Matches.Count > 0)
                        {
                            // If we did not actually select an item from the autocomplete list, show a failed validation.
                            if (ExactMatches.Count == 0)
                            {
                                // A single prefix match is accepted: Text takes the record's full
                                // name and its value member becomes the selected value. The value
                                // member must hold an int, since the boxed value is unboxed to
                                // int.
                                if (dataSource.Matches.Count == 1)
                                {
                                    // Only suggest if the autocomplete text is the same as the end value.
                                    // ReSharper disable once AssignNullToNotNullAttribute
                                    Font = new Font(Font, FontStyle.Regular);
                                    ForeColor = Color.Red;
                                    foreach (var match in dataSource.Matches)
                                    {
                                        var properties = TypeDescriptor.GetProperties(match);
                                        var property = properties.Find(displayMember, true);
                                        var name = (string) property.GetValue(match);
                                        if (name.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            Text = name;
                                            var property2 = properties.Find(parentLookupControl.ValueMember, true);
                                            parentLookupControl.SelectedValue = (int) property2.GetValue(match);
                                            // ReSharper disable once AssignNullToNotNullAttribute
                                            Font = new Font(Font, FontStyle.Underline);
                                            ForeColor = SystemColors.ControlText;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Set an error about suggestions.
                                    Font = new Font(Font, FontStyle.Regular);
                                    ForeColor = Color.Red;
                                }
                            }
                            else if (ExactMatches.Count == 1)
                            {
                                // ReSharper disable once AssignNullToNotNullAttribute
                                Font = new Font(Font, FontStyle.Underline);
                                ForeColor = SystemColors.ControlText;
                            }
                            else if (ExactMatches.Count > 1)
                            {
                                // Multiple suggestion.
                                // ReSharper disable once AssignNullToNotNullAttribute
                                Font = new Font(Font, FontStyle.Regular);
                                ForeColor = Color.Gray;
                            }
                        }
                        else
                        {
                            // Set an error about invalid text input.
                            // ReSharper disable once AssignNullToNotNullAttribute
                            Font = new Font(Font, FontStyle.Regular);
                            ForeColor = Color.Red;
                        }
                    }
                }
            }
            else
            {
                Font = new Font(Font, FontStyle.Underline);
                ForeColor = SystemColors.ControlText;
            }

            base.OnValidating(e);
        }

        /// <summary>
        ///   Process tab key and pass new caret value to data grid view if it here. Because of validation of this 
        ///   control, we only want to change active value if we are in a data grid view and the tab key is pressed. In
        ///   this case, we want to save this value and move the caret to the next field.
        /// </summary>
        /// <remarks>
        ///   <para>In all other cases we just send the message onto the base class.</para>
        /// </remarks>
        /// <returns>Whether or not the tab key was consumed.</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // In a grid, Tab commits the selected value before the base class moves focus to the
            // next cell.
            if (parentLookupControl != null && parentLookupControl.EditingControlDataGridView != null &&
                keyData == Keys.Tab)
                parentLookupControl.SetSelectedValue();
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        ///   Clears the cached exact matches when the text changes.
        /// </summary>
        /// <param name="e">Event arguments to pass up.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Exact matches depend on Text, so every change drops the cache. It is rebuilt on the
            // next read.
            exactMatches = null;
        }
    }
}
