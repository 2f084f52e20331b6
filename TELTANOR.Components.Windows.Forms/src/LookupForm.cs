using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTANOR.Components.Windows.Forms.Properties;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    ///   Modal dialog form for user to select a single record.
    /// </summary>
    public class LookupForm : Windows8Form
    {
        /// <summary>
        ///   Constructs a new instance of the LookupForm class.
        /// </summary>
        public LookupForm()
        {
            InitializeComponent();

            // Each entry carries its KeywordSearchType in Tag. ApplyFilter casts SelectedItem.Tag
            // back to that enum, so every item added here needs one.
            searchTypeComboBox.Items.Add(new ExtendedComboBoxItem("Starts With", KeywordSearchType.StartsWith));
            searchTypeComboBox.Items.Add(new ExtendedComboBoxItem("Contains", KeywordSearchType.Contains));
            searchTypeComboBox.Items.Add(new ExtendedComboBoxItem("Exact", KeywordSearchType.Exact));
            // Selecting index 0 raises SelectedIndexChanged and runs ApplyFilter. The search text
            // is still empty then, so only the empty result is shown and the data source, not yet
            // assigned, is never touched.
            searchTypeComboBox.SelectedIndex = 0;
        }

        #region Private Fields

        /// <summary>
        /// Filled with the match count; 3 gives "3 result(s) found.".
        /// </summary>
        private const string ResultsLabelText = "{0} result(s) found.";
        /// <summary>
        /// The single default column is this much narrower than the list so a vertical scroll bar
        /// fits. The designer list width of 544 gives a 523 pixel column.
        /// </summary>
        private const int EmptyVerticalScrollBarWidth = 21;
        private string recordType;
        private string displayMember;
        private IAsyncLookupList dataSource;
        [NonSerialized] private readonly object syncRoot = new object();
        private bool showDisambiguationWarning = true;
        private readonly ExtendedColumnHeaderCollection columns = new ExtendedColumnHeaderCollection();

        #endregion

        /// <summary>
        ///   Gets or sets whether to the warning message displayed at the top of the modal dialog.
        /// </summary>
        /// <value>
        ///   <see langword="true"/> to show the text, otherwise <see langword="false"/>. The default is
        ///   <see langword="true"/>.
        /// </value>
        public bool ShowDisambiguationWarning
        {
            get { return showDisambiguationWarning; }
            set
            {
                if (showDisambiguationWarning != value)
                {
                    showDisambiguationWarning = value;
                    if (value == false)
                    {
                        // The warning label spans the strip from 8 to 40 at the top, so every
                        // control below it moves up 40. The list also grows by 40 so its bottom
                        // edge stays in place. OK, Cancel and the results label are anchored to
                        // the bottom and follow the smaller form instead. With the designer sizes,
                        // the minimum height goes from 314 to 274.
                        SuspendLayout();
                        warningLabel.Visible = false;
                        foreach (Control control in Controls)
                            if (!ReferenceEquals(control, okButton) && !ReferenceEquals(control, cancelButton) &&
                                !ReferenceEquals(control, resultsLabel))
                            {
                                control.Top -= 40;
                                if (ReferenceEquals(control, resultsExtendedListView)) control.Height += 40;
                            }
                        MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height - 40);
                        Size = new Size(Width, Height - 40);
                        ResumeLayout();
                    }
                }
            }
        }

        /// <summary>
        ///   Gets or sets the name of the type of record this object relates to.
        /// </summary>
        /// <value>The default is <see langword="null"/>.</value>
        public string RecordType
        {
            get { return recordType; }
            set
            {
                if (recordType != value)
                {
                    recordType = value;
                    // Text and the warning label start as templates with a {0} placeholder, such
                    // as "Find {0}". The record type is substituted into them in place.
                    Text = string.Format(Text, value);
                    warningLabel.Text = string.Format(warningLabel.Text, value);
                }
            }
        }

        /// <summary>
        ///   Gets or sets the keywords to filter the search by.
        /// </summary>
        /// <value>The default is <see langword="null"/>.</value>
        public string SearchQuery
        {
            get { return searchQueryTextBox.Text; }
            set { searchQueryTextBox.Text = value; }
        }

        /// <summary>
        ///   Gets or sets the name of the property to display in the results list.
        /// </summary>
        /// <value>The default is <see langword="null"/>.</value>
        public string DisplayMember
        {
            get { return displayMember; }
            set
            {
                if (displayMember != value)
                {
                    displayMember = value;
                    // The list's columns are rebuilt on every change. With no custom Columns, a
                    // single untitled column bound to DisplayMember is used; otherwise the custom
                    // columns are copied in. Columns must therefore be filled before this property
                    // is set.
                    if (resultsExtendedListView.Columns.Count > 0) resultsExtendedListView.Columns.Clear();
                    if (columns.Count == 0)
                    {
                        var header = new ExtendedColumnHeader();
                        header.Width = resultsExtendedListView.Width - EmptyVerticalScrollBarWidth;
                        header.MappingName = displayMember;
                        header.Text = string.Empty;
                        resultsExtendedListView.Columns.Add(header);
                    }
                    else
                        resultsExtendedListView.Columns.AddRange(columns);
                }
            }
        }

        /// <summary>
        ///   Gets or sets the name of the property to associate as the value, and to return when the user selects a 
        ///   record.
        /// </summary>
        /// <value>The default is <see langword="null"/>.</value>
        public string ValueMember
        {
            get { return resultsExtendedListView.ValueMember; }
            set { resultsExtendedListView.ValueMember = value; }
        }

        /// <summary>
        ///   Gets or sets the data source for the search.
        /// </summary>
        /// <value>The default is <see langword="null"/>.</value>
        public IAsyncLookupList DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // Results come back through MatchesAvailable, which refreshes the list and the
                // count.
                if (dataSource != null)
                    dataSource.MatchesAvailable += dataSource_MatchesAvailable;
            }
        }

        /// <summary>
        ///   Gets the column definitions for the returned rows.
        /// </summary>
        public ExtendedColumnHeaderCollection Columns
        {
            get { return columns; }
        }

        /// <summary>
        ///   Gets the value of the property indentified as the value member for the currently selected item in the list.
        /// </summary>
        /// <value>The value of the value member from the selected record.</value>
        public object SelectedValue
        {
            get
            {
                // Null whenever no row is selected, so callers must check before using the value.
                if (resultsExtendedListView.SelectedItems.Count > 0)
                    return resultsExtendedListView.SelectedValue;
                else
                    return null;
            }
        }

        /// <summary>
        ///   Gets the value of the property indentified as the display member for the currently selected item in the
        ///   list.
        /// </summary>
        /// <value>The value of the display member from the selected record.</value>
        public string SelectedDisplayName
        {
            get
            {
                if (resultsExtendedListView.SelectedItems.Count > 0)
                {
                    // Each list item's Tag holds its record. The display member property must be a
                    // string, or the cast fails.
                    var match = resultsExtendedListView.SelectedItems[0].Tag;
                    var properties = TypeDescriptor.GetProperties(match);
                    var property = properties.Find(displayMember, true);
                    return (string) property.GetValue(match);
                }
                else
                    return null;
            }
        }

        /// <summary>
        ///   Shows the matches and updates the total record count.
        /// </summary>
        private void DisplayResults(bool showEmpty)
        {
            // Both paths hide the loading indicator, so it stays visible only while a search is
            // outstanding.
            if (showEmpty)
            {
                resultsExtendedListView.DataSource = null;
                resultsLabel.Text = string.Format(ResultsLabelText, 0);
            }
            else
            {
                resultsExtendedListView.DataSource = dataSource.Matches;
                resultsLabel.Text = string.Format(ResultsLabelText, dataSource.Matches.Count);
            }
            loadingPictureBox.Visible = false;
        }

        /// <summary>
        ///   Search for matching records.
        /// </summary>
        private void ApplyFilter()
        {
            // Any new search replaces the list, so OK stays disabled until the user selects a row
            // in the new results.
            okButton.Enabled = false;
            // An empty query clears the list without calling the data source. Otherwise the search
            // runs asynchronously, and dataSource_MatchesAvailable fills the list later.
            if (searchQueryTextBox.Text.Length > 0)
            {
                var item = (ExtendedComboBoxItem) searchTypeComboBox.SelectedItem;
                var searchType = (KeywordSearchType) item.Tag;
                loadingPictureBox.Visible = true;
                dataSource.FillMatchesAsync(searchQueryTextBox.Text, searchType);
            }
            else
                DisplayResults(true);
        }

        #region Event Handling

        /// <summary>
        ///   Raises the <see cref="Form.Load" /> event when the form loads.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains event data.
        /// </param>
        private void LookupForm_Load(object sender, EventArgs e)
        {
            // Focusing the search box lets typing start a search at once.
            ActiveControl = searchQueryTextBox;
        }

        /// <summary>
        ///   Raises the <see cref="AsyncLookupList.MatchesAvailable" /> event.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains event data.
        /// </param>
        /// <remarks>
        ///   <para>
        ///     Lock is used here to prevent reentrance while the results are displayed.
        ///   </para>
        ///   <para>
        ///     Also, it is important that this procedure execute on the event thread, not the worker thread.
        ///   </para>
        /// </remarks>
        private void dataSource_MatchesAvailable(object sender, MatchesAvailableEventArgs e)
        {
            if (!IsDisposed)
            {
                // MatchesAvailable may arrive on a worker thread. Invoke re-enters this handler on
                // the UI thread and blocks the raising thread until the list is shown. The
                // IsDisposed check skips results that arrive after the form is gone.
                if (InvokeRequired)
                {
                    var del = new EventHandler<MatchesAvailableEventArgs>(dataSource_MatchesAvailable);
                    Invoke(del, sender, e);
                }
                else
                {
                    lock (syncRoot)
                    {
                        DisplayResults(false);
                    }
                }
            }
        }

        /// <summary>
        ///   Raises the <see cref="ListView.SelectedIndexChanged" /> event when the selection in the results list
        ///   changes.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains event data.
        /// </param>
        private void resultsExtendedListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            okButton.Enabled = (resultsExtendedListView.SelectedItems.Count > 0);
        }

        /// <summary>
        ///   Raises the <see cref="ListView.DoubleClick" /> event when the user double clicks the list.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs"/> that contains event data.
        /// </param>
        private void resultsExtendedListView_DoubleClick(object sender, EventArgs e)
        {
            // Double-click only confirms when a row is selected, matching the enabled state of OK.
            if (resultsExtendedListView.SelectedItems.Count > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        ///   Raises the <see cref="Control.TextChanged" /> event when the search text changes.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains event data.
        /// </param>
        private void searchQueryTextBox_TextChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        ///   Raises the selected index changed event when the selection in the search type combo box changes.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains event data.
        /// </param>
        private void searchTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        #endregion

        /// <summary>
        ///   Clean up all of the resources used by this component.
        /// </summary>
        /// <param name="disposing">
        ///   <see langword="true"/> if this method is called by user code; otherwise
        ///   <see langword="false"/> if called indirectly by the .NET Component runtime services.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof (LookupForm));
            this.searchQueryTextBox = new System.Windows.Forms.TextBox();
            this.searchForLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.loadingPictureBox = new System.Windows.Forms.PictureBox();
            this.searchPictureBox = new System.Windows.Forms.PictureBox();
            this.searchTypeComboBox = new System.Windows.Forms.ComboBox();
            this.resultsLabel = new System.Windows.Forms.Label();
            this.warningLabel = new TELTANOR.Components.Windows.Forms.TipLabel();
            this.resultsExtendedListView = new TELTANOR.Components.Windows.Forms.ExtendedListView();
            ((System.ComponentModel.ISupportInitialize)(this.loadingPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // searchQueryTextBox
            // 
            this.searchQueryTextBox.Location = new System.Drawing.Point(96, 48);
            this.searchQueryTextBox.Name = "searchQueryTextBox";
            this.searchQueryTextBox.Size = new System.Drawing.Size(328, 22);
            this.searchQueryTextBox.TabIndex = 2;
            this.searchQueryTextBox.TextChanged += new System.EventHandler(this.searchQueryTextBox_TextChanged);
            // 
            // searchForLabel
            // 
            this.searchForLabel.Location = new System.Drawing.Point(32, 51);
            this.searchForLabel.Name = "searchForLabel";
            this.searchForLabel.Size = new System.Drawing.Size(64, 16);
            this.searchForLabel.TabIndex = 1;
            this.searchForLabel.Text = "Search for:";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(392, 248);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(472, 248);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // loadingPictureBox
            // 
            this.loadingPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.loadingPictureBox.BackColor = System.Drawing.SystemColors.Window;
            this.loadingPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("loadingPictureBox.Image")));
            this.loadingPictureBox.Location = new System.Drawing.Point(16, 112);
            this.loadingPictureBox.Name = "loadingPictureBox";
            this.loadingPictureBox.Size = new System.Drawing.Size(528, 32);
            this.loadingPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.loadingPictureBox.TabIndex = 7;
            this.loadingPictureBox.TabStop = false;
            this.loadingPictureBox.Visible = false;
            // 
            // searchPictureBox
            // 
            this.searchPictureBox.Image = global::TELTANOR.Components.Windows.Forms.Properties.Resources.Find;
            this.searchPictureBox.Location = new System.Drawing.Point(8, 48);
            this.searchPictureBox.Name = "searchPictureBox";
            this.searchPictureBox.Size = new System.Drawing.Size(16, 16);
            this.searchPictureBox.TabIndex = 2;
            this.searchPictureBox.TabStop = false;
            // 
            // searchTypeComboBox
            // 
            this.searchTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.searchTypeComboBox.FormattingEnabled = true;
            this.searchTypeComboBox.Location = new System.Drawing.Point(432, 48);
            this.searchTypeComboBox.Name = "searchTypeComboBox";
            this.searchTypeComboBox.Size = new System.Drawing.Size(121, 21);
            this.searchTypeComboBox.TabIndex = 8;
            this.searchTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.searchTypeComboBox_SelectedIndexChanged);
            // 
            // resultsLabel
            // 
            this.resultsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resultsLabel.Location = new System.Drawing.Point(8, 256);
            this.resultsLabel.Name = "resultsLabel";
            this.resultsLabel.Size = new System.Drawing.Size(336, 16);
            this.resultsLabel.TabIndex = 9;
            this.resultsLabel.Text = "0 result(s) found.";
            // 
            // warningLabel
            // 
            this.warningLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.warningLabel.BackColor = System.Drawing.Color.LightYellow;
            this.warningLabel.ImageType = TELTANOR.Components.Windows.Forms.TipLabelImageType.Warning;
            this.warningLabel.Location = new System.Drawing.Point(8, 8);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(544, 32);
            this.warningLabel.TabIndex = 0;
            this.warningLabel.Text = "More than one {0} was found matching the name entered. Please select the {0} to us" +
    "e.";
            // 
            // resultsExtendedListView
            // 
            this.resultsExtendedListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultsExtendedListView.FullRowSelect = true;
            this.resultsExtendedListView.HideSelection = false;
            this.resultsExtendedListView.Location = new System.Drawing.Point(8, 80);
            this.resultsExtendedListView.MultiSelect = false;
            this.resultsExtendedListView.Name = "resultsExtendedListView";
            this.resultsExtendedListView.Size = new System.Drawing.Size(544, 160);
            this.resultsExtendedListView.TabIndex = 3;
            this.resultsExtendedListView.UseCompatibleStateImageBehavior = false;
            this.resultsExtendedListView.View = System.Windows.Forms.View.Details;
            this.resultsExtendedListView.SelectedIndexChanged += new System.EventHandler(this.resultsExtendedListView_SelectedIndexChanged);
            this.resultsExtendedListView.DoubleClick += new System.EventHandler(this.resultsExtendedListView_DoubleClick);
            // 
            // LookupForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(560, 280);
            this.Controls.Add(this.resultsLabel);
            this.Controls.Add(this.searchTypeComboBox);
            this.Controls.Add(this.loadingPictureBox);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.resultsExtendedListView);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.searchForLabel);
            this.Controls.Add(this.searchPictureBox);
            this.Controls.Add(this.searchQueryTextBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(576, 314);
            this.Name = "LookupForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find {0}";
            this.Load += new System.EventHandler(this.LookupForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.loadingPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox searchQueryTextBox;
        private System.Windows.Forms.PictureBox searchPictureBox;
        private System.Windows.Forms.Label searchForLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private ExtendedListView resultsExtendedListView;
        private TipLabel warningLabel;
        private System.Windows.Forms.PictureBox loadingPictureBox;
        private System.Windows.Forms.ComboBox searchTypeComboBox;
        private System.Windows.Forms.Label resultsLabel;

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
