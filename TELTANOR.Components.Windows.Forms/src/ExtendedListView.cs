/*
 * Shows data from an IList or IListSource in a Details-view ListView, reading the rows through the
 * CurrencyManager that the BindingContext supplies for DataSource and DataMember. DataBind makes
 * one ListViewItem per list entry and stores the entry in the item's Tag. Cell text comes from the
 * item properties: either every property in order, with columns generated to match, or only the
 * properties named by each column's MappingName. Text passes through the CellFormatting event, the
 * column's Format string or Convert.ToString, and bool values that print as plain True or False
 * are redrawn in the Marlett font. Clicking a header sorts by that column and shows an arrow,
 * using native header flags when the application is themed and two drawn bitmaps otherwise. A
 * child label shows EmptyText while the list has no items, scroll messages and wheel turns are
 * raised as Scroll events, and Ctrl+C copies the selected rows as tab-separated text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms {
    /// <devdoc>
    ///     Encapsulates the standard Win32 list view and adds the ability to load 
    ///     itself from a DataSource.
    /// </devdoc>
    /// <seealso cref="ListView"/>
    [ToolboxBitmap(typeof(ListView))]
    public class ExtendedListView : ListView {
        /// <summary>
        /// Holds the two fallback sort arrows drawn by GetArrowBitmap, filled lazily by
        /// LoadHeaderImages, so index 0 is the ascending arrow and index 1 the descending arrow.
        /// </summary>
        ImageList imageList = new ImageList();
        /// <summary>
        /// Child label laid over the list area to show EmptyText; WmEraseBackground and
        /// LvmDeleteAllItems switch its visibility.
        /// </summary>
        Label emptyTextLabel = new Label();
        /// <summary>
        /// Wheel movement in the vertical direction that has not yet added up to one full scroll
        /// step; OnMouseWheel carries it from call to call.
        /// </summary>
        int wheelDelta;
        /// <summary>
        /// Same running remainder as wheelDelta, but for horizontal wheel messages handled in
        /// WmMouseHWheel.
        /// </summary>
        int wheelHDelta;

        #region Constructor

        /// <devdoc>
        ///     Creates an instance of the ExtendedListView class.
        /// </devdoc>
        public ExtendedListView() {
            // Setup ImageList
            imageList.ImageSize = new Size(8, 8);
            // Magenta is the colour GetArrowBitmap fills behind each arrow, so the background of
            // the arrow bitmaps drops out when they are drawn in the header.
            imageList.TransparentColor = Color.Magenta;

            // Set parent properties
            this.View = View.Details;

            // Setup columns
            columns.ListChanged += new EventHandler(columns_ListChanged);

            // Setup label
            emptyTextLabel.Location = new Point(0, 30);
            // The label starts 30 pixels down so that it sits below the column header instead of
            // covering it.
            emptyTextLabel.FlatStyle = FlatStyle.System;
            // Width and height are taken from the control's size at construction time;
            // OnSizeChanged keeps them in step after that.
            emptyTextLabel.Width = this.Width;
            emptyTextLabel.Height = this.Height - 30;
            emptyTextLabel.TextAlign = ContentAlignment.TopCenter;
            // With mnemonics off, an ampersand in EmptyText is shown as-is and is not turned into
            // an underlined access key.
            emptyTextLabel.UseMnemonic = false;
            this.Controls.Add(emptyTextLabel);
        }

        #endregion

        #region General properties

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        object dataSource;

        /// <summary>
        /// Gets or sets the data source that the list view is displaying data for.
        /// </summary>
        [AttributeProvider(typeof(System.ComponentModel.IListSource))]
        [Category("Data")]
        [Description("Indicates the source of data for the ListView.")]
        [DefaultValue(null)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public object DataSource {
            // Returns whatever object was assigned, not the resolved list; the list that is
            // actually shown is looked up through BindingContext[dataSource, dataMember].
            get { return dataSource; }
            set {
                // Null is accepted, but any other value must be an IList or an IListSource.
                // Anything else throws before any state changes.
                if (value != null && !(value is System.Collections.IList)
                    && !(value is System.ComponentModel.IListSource)) {
                    throw new ArgumentException("Complex DataBinding accepts as a data source either an IList or an IListSource.", "value");
                }

                // This is a reference comparison on object, so assigning the same instance again
                // does not rebind and does not raise DataSourceChanged.
                if (dataSource != value) {
                    dataSource = value;
                    // In design mode the value is only stored: no items are built and
                    // DataSourceChanged is not raised.
                    if (!this.DesignMode) {
                        if (value == null) {
                            // Setting the source to null also forgets DataMember. The field is
                            // written directly so the DataMember setter does not run a second
                            // clear and raise a second event.
                            if (!String.IsNullOrEmpty(dataMember))
                                dataMember = null;
                            ClearDataBinding();
                        }
                        else {
                            DataBind();
                        }

                        // Raised after the rebind or clear has finished, so handlers see the new
                        // items.
                        OnDataSourceChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        string dataMember;

        /// <summary>
        /// Gets or sets the specific list in the DataSource that the list view is bound to.
        /// </summary>
        [Editor("Design.DataMemberListEditor,System.Design", typeof(UITypeEditor))]
        [Description("Indicates a sub-list of the DataSource to show in the ListView.")]
        [DefaultValue(null)]
        [Category("Data")]
        public string DataMember {
            get { return dataMember; }
            set {
                // String comparison by value: setting an equal member name does nothing.
                if (dataMember != value) {
                    dataMember = value;
                    if (!this.DesignMode) {
                        // Changing the member with no source only clears the items. With a source,
                        // the whole list is rebuilt for the new member.
                        if (dataSource == null) {
                            ClearDataBinding();
                        }
                        else {
                            DataBind();
                        }

                        OnDataSourceChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        bool customSort;

        /// <summary>
        /// Gets or sets a value indicating whether to use the custom sort comparer and the operation to sort the items.
        /// </summary>
        [Category("Data")]
        [DefaultValue(false)]
        [Description("Indicates whether a custom IComparer should be used for sorting.")]
        public bool CustomSort {
            // Read only by OnColumnClick: when it is true, clicking a header does not replace
            // ListViewItemSorter.
            get { return customSort; }
            set { customSort = value; }
        }

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        bool autoGenerateColumns;

        /// <summary>
        /// Gets or sets a value indicating whether columns are generated based on the DataSource values.
        /// </summary>
        [Description("Indicates whether to automatically generate columns based on the data source.")]
        [DefaultValue(false)]
        [Category("Data")]
        public bool AutoGenerateColumns {
            // When true, DataBind rebuilds Columns from the item properties on every bind and
            // sizes them afterwards.
            get { return autoGenerateColumns; }
            set {
                // Turning this on with a source already set rebinds at once, so the generated
                // columns appear without another DataSource assignment.
                if (autoGenerateColumns != value) {
                    autoGenerateColumns = value;
                    if (!this.DesignMode) {
                        if (dataSource != null)
                            DataBind();
                    }
                }
            }
        }

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        bool guessDataTypes;

        /// <summary>
        /// Gets or sets a value indicating whether we use regular expressions to guess the data types based on the values.
        /// </summary>
        [DefaultValue(false)]
        [Description("Indicates whether to use regular expressions to guess the data types based on the text of items.")]
        [Category("Data")]
        public bool GuessDataTypes {
            get { return guessDataTypes; }
            set { guessDataTypes = value; }
        }

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        bool autoSizeColumns;

        /// <summary>
        /// Gets or sets a value indicating whether columns are automatically sized to fit their contents.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Indicates whether columns are automatically sized to fit their contents.")]
        public bool AutoSizeColumns {
            // Setting this to true sizes the current columns once, straight away. Setting it to
            // false leaves the current widths as they are.
            get { return autoSizeColumns; }
            set {
                autoSizeColumns = value;
                if (value == true)
                    SetColumnWidths();
            }
        }
        #endregion

        #region Columns

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        readonly ExtendedColumnHeaderCollection columns = new ExtendedColumnHeaderCollection();

        /// <summary>
        /// Gets the columns that the list view is displaying.
        /// </summary>
        [Category("Behavior")]
        [MergableProperty(false)]
        [Description("The columns shown in Details view.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Localizable(true)]
        public ExtendedColumnHeaderCollection Columns {
            // Hides the base Columns property. Callers edit this extended collection, and
            // RefreshColumns copies its contents into the native column set.
            get { return columns; }
        }

        /// <summary>
        /// Copies the extended collection into base.Columns by clearing the native columns and
        /// adding every header again, in order. Called from columns_ListChanged and after
        /// auto-generation.
        /// </summary>
        private void RefreshColumns() {
            ExtendedColumnHeader[] cols = columns.ToArray();
            // The array is taken before the clear, so the native columns are replaced as a whole.
            base.Columns.Clear();
            base.Columns.AddRange(cols);
        }

        /// <summary>
        /// Rebuilds Columns from the item properties. It uses the same skip rule as the
        /// auto-generate branch of CreateSubItems, so column n always matches the nth displayed
        /// value.
        /// </summary>
        private void CreateColumnsFromDataSource(PropertyDescriptorCollection properties) {
            // The clear and the adds are grouped between BeginUpdate and EndUpdate on the
            // collection.
            columns.BeginUpdate();

            // Clear existing columns
            if (columns.Count > 0)
                columns.Clear();

            // Create columns from data source
            foreach (PropertyDescriptor desc in properties) {
                // The ValueMember property is matched case-sensitively, while ImageIndex is
                // matched in any case. Example: with the properties Id, Name, ImageIndex and
                // Price, and ValueMember "Id", only the columns Name and Price are created.
                if (desc.Name != valueMember && !desc.Name.Equals("ImageIndex", StringComparison.OrdinalIgnoreCase)) {
                    ExtendedColumnHeader col = new ExtendedColumnHeader();
                    col.Text = desc.Name;
                    // Setting MappingName gives GetFormattedText a non-null mapping for this
                    // column, so the column's Format and CellFormatting still apply to generated
                    // columns.
                    col.MappingName = desc.Name;
                    columns.Add(col);
                }
            }
            columns.EndUpdate();

            // Add them to the view
            RefreshColumns();
        }
        #endregion

        #region Data Binding

        /// <devdoc>
        ///     Member variable of the same name.
        /// </devdoc>
        string valueMember;

        /// <summary>
        /// Gets or sets a property of the DataSource that specifies the data in the DataMember that is used as the actual values in the list items.
        /// </summary>
        [Category("Data")]
        [Description("Specifies the property of the data source from which to draw the value.")]
        [DefaultValue(null)]
        [Editor("Design.DataMemberFieldEditor", typeof(UITypeEditor))]
        public string ValueMember {
            // Names the item property that SelectedValue and SelectedValues return. With
            // AutoGenerateColumns on, this property is also left out of the columns.
            get {
                return valueMember;
            }
            // Setting it does not rebind. Generated columns and cell text only reflect the new
            // name on the next DataBind.
            set {
                valueMember = value;
            }
        }

        /// <summary>
        /// Reads the ValueMember property from the data object stored in the first selected item's
        /// Tag, using the current CurrencyManager's property descriptors.
        /// </summary>
        [Browsable(false)]
        public object SelectedValue {
            get {
                // Returns null when nothing is bound, when nothing is selected or when the first
                // selected item has no data object attached.
                if (dataSource == null || SelectedItems.Count == 0 || SelectedItems[0].Tag == null)
                    return null;

                // Also returns null before a BindingContext exists or when ValueMember is unset,
                // since both are needed to look the value up.
                if (BindingContext == null || dataSource == null || valueMember == null)
                    return null;

                CurrencyManager cm = (CurrencyManager)BindingContext[dataSource, dataMember];
                return DataBindingHelpers.GetItemPropertyValue(SelectedItems[0].Tag, valueMember, cm);
            }
        }

        /// <summary>
        /// Like SelectedValue, but returns one value per selected item, in SelectedItems order.
        /// </summary>
        [Browsable(false)]
        public ICollection SelectedValues {
            get {
                if (dataSource == null || SelectedItems.Count == 0 || SelectedItems[0].Tag == null)
                    return null;

                if (BindingContext == null || dataSource == null || valueMember == null)
                    return null;

                CurrencyManager cm = (CurrencyManager)BindingContext[dataSource, dataMember];
                // The capacity is set to the selection count, because exactly one value is added
                // per selected item.
                ArrayList values = new ArrayList(SelectedItems.Count);
                for (int i = 0; i < SelectedItems.Count; i++) {
                    values.Add(DataBindingHelpers.GetItemPropertyValue(SelectedItems[i].Tag, valueMember, cm));
                }

                return values;
            }
        }

        #endregion

        #region Sorting
        /// <summary>
        /// -1 means no column is sorted. SortOrder.None means no direction. OnColumnClick,
        /// SortOrder and SortColumn share these two fields.
        /// </summary>
        int sortColumn = -1;
        SortOrder sortOrder = SortOrder.None;

        /// <summary>
        /// Gets or sets a value indicating the sort order of the columns.
        /// </summary>
        [DefaultValue(SortOrder.None)]
        [Description("How items in the list are sorted.")]
        [System.ComponentModel.Category("Data")]
        public SortOrder SortOrder {
            get {
                return sortOrder;
            }
            // Stores the direction. If a column is already chosen, it also installs a new comparer
            // for that column and updates its header arrow; assigning ListViewItemSorter makes the
            // ListView re-sort.
            set {
                sortOrder = value;
                // With no column chosen, the direction is only remembered and takes effect when
                // SortColumn is set.
                if (sortColumn != -1) {
                    ListViewItemSorter = new ListViewItemComparer(Columns[sortColumn], value);
                    SetHeaderIcon(sortColumn, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the column data is sorted by.
        /// </summary>
        [DefaultValue(-1)]
        [System.ComponentModel.Category("Data")]
        [Description("The index of the column data is sorted by.")]
        public int SortColumn {
            get {
                return sortColumn;
            }
            // Moves the sort to another column: the arrow is removed from the old column first,
            // then the new column gets a comparer and an arrow. Example: Ascending on column 2,
            // then set to 0, removes the arrow on 2 and shows the up arrow on 0.
            set {
                if (sortColumn != value) {
                    // Only clears an arrow that can be showing, which needs both a real column and
                    // a direction.
                    if (sortOrder != SortOrder.None && sortColumn > -1) {
                        SetHeaderIcon(sortColumn, SortOrder.None);
                    }
                    sortColumn = value;

                    // Setting a column while the direction is None just records it. Sorting starts
                    // once SortOrder is set.
                    if (sortOrder != SortOrder.None && value > -1) {
                        ListViewItemSorter = new ListViewItemComparer(Columns[value], sortOrder);
                        SetHeaderIcon(value, sortOrder);
                    }
                }
            }
        }

        #endregion

        #region Empty View
        /// <summary>
        /// Gets or sets a value indicating the text to display when the list view has no data to display.
        /// </summary>
        [Description("The text displayed when the control is empty.")]
        [DefaultValue("")]
        [Category("Appearance")]
        public string EmptyText {
            // Stored directly on the label, which is why the default is an empty string and not
            // null.
            get { return emptyTextLabel.Text; }
            set { emptyTextLabel.Text = value; }
        }

        #endregion

        #region Scrolling
        private const int SIF_TRACKPOS = 0x10;

        /// <summary>
        /// Asks Windows for the current position of the horizontal scroll bar. Reading Handle
        /// creates the window if it does not exist yet.
        /// </summary>
        public int HorizontalScrollingOffset {
            get {
                SCROLLINFO NativeSCROLLINFO = new SCROLLINFO();
                NativeSCROLLINFO.fMask = NativeMethods.SIF_POS | SIF_TRACKPOS;
                // GetScrollInfo needs cbSize set to the structure size. The returned nPos is the
                // committed position, not the position during a thumb drag.
                NativeSCROLLINFO.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
                NativeMethods.GetScrollInfo(new HandleRef(this, this.Handle), NativeMethods.SB_HORZ, NativeSCROLLINFO);
                return NativeSCROLLINFO.nPos;
            }
        }

        /// <summary>
        /// Vertical counterpart of HorizontalScrollingOffset, read the same way from the vertical
        /// bar.
        /// </summary>
        public int VerticalScrollingOffset {
            get {
                SCROLLINFO NativeSCROLLINFO = new SCROLLINFO();
                NativeSCROLLINFO.fMask = NativeMethods.SIF_POS | SIF_TRACKPOS;
                NativeSCROLLINFO.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
                NativeMethods.GetScrollInfo(new HandleRef(this, Handle), NativeMethods.SB_VERT, NativeSCROLLINFO);
                return NativeSCROLLINFO.nPos;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Each event below keeps its own delegate field with explicit add and remove, and its On
        /// method raises it only when at least one handler is attached.
        /// </summary>
        private EventHandler dataSourceChanged;
        public event EventHandler DataSourceChanged {
            add { dataSourceChanged += value; }
            remove { dataSourceChanged -= value; }
        }

        /// <summary>
        /// Raised by the DataSource and DataMember setters after the rebind or clear.
        /// </summary>
        protected virtual void OnDataSourceChanged(EventArgs e) {
            if (dataSourceChanged != null)
                dataSourceChanged(this, e);
        }

        /// <summary>
        /// Raised once per item after its text and subitems are built, both during a full bind and
        /// when a single row is refreshed. Handlers get the item and its data object and can
        /// restyle the item.
        /// </summary>
        private EventHandler<ListViewItemEventArgs> itemDataBound;
        public event EventHandler<ListViewItemEventArgs> ItemDataBound {
            add { itemDataBound += value; }
            remove { itemDataBound -= value; }
        }

        /// <summary>
        /// Derived classes can override this to change items before or after subscribers see them.
        /// </summary>
        protected virtual void OnItemDataBound(ListViewItemEventArgs e) {
            if (itemDataBound != null)
                itemDataBound(this, e);
        }

        /// <summary>
        /// Raised for each mapped cell, but only when a handler is attached. A string Value set by
        /// the handler replaces the default formatting for that cell.
        /// </summary>
        private EventHandler<ListViewCellFormattingEventArgs> cellFormatting;
        public event EventHandler<ListViewCellFormattingEventArgs> CellFormatting {
            add { cellFormatting += value; }
            remove { cellFormatting -= value; }
        }

        /// <summary>
        /// Called from GetFormattedText with the raw value, the target type string, and the column
        /// and row numbers.
        /// </summary>
        protected virtual void OnCellFormatting(ListViewCellFormattingEventArgs e) {
            if (cellFormatting != null)
                cellFormatting(this, e);
        }

        /// <summary>
        /// Raised for vertical and horizontal scroll-bar messages, and for wheel movement once it
        /// adds up to a full step.
        /// </summary>
        private ScrollEventHandler scroll;
        public event ScrollEventHandler Scroll {
            add { scroll += value; }
            remove { scroll -= value; }
        }

        protected virtual void OnScroll(ScrollEventArgs e) {
            if (scroll != null)
                scroll(this, e);
        }

        #endregion

        #region Internal helpers
        /// <summary>
        /// Header format flag meaning the item shows its text. It is set in every branch of
        /// SetHeaderIcon, because the format is replaced as a whole.
        /// </summary>
        private const int HDF_STRING = 0x4000;
        /// <summary>
        /// Puts the header image after the text; SetHeaderIcon leaves it off for right-aligned
        /// columns.
        /// </summary>
        private const int HDF_BITMAP_ON_RIGHT = 0x1000;
        /// <summary>
        /// Unicode form of the header set-item message, sent with an HDITEM for one column.
        /// </summary>
        private const int HDM_SETITEMW = 0x120C;

        /// <devdoc>
        ///     Resets and disposes of the data binding.
        /// </devdoc>
        private void ClearDataBinding() {
            // Removes every item. Columns are dropped only when they were generated, so columns
            // defined by the user stay.
            Items.Clear();
            if (autoGenerateColumns)
                base.Columns.Clear();
            // The label is updated directly for the same reason given at the end of DataBind.
            if (!NativeMethods.IsWindows)
                WmEraseBackground();
        }

        /// <summary>
        /// Adds the ascending arrow, then the descending arrow, so their indexes match
        /// (int)sortOrder - 1 in SetHeaderIcon. The image list is then attached to the header
        /// window found with LVM_GETHEADER.
        /// </summary>
        private void LoadHeaderImages() {
            // Load sorting images
            imageList.Images.Add(GetArrowBitmap(SortOrder.Ascending));
            imageList.Images.Add(GetArrowBitmap(SortOrder.Descending));

            // Associate headers with imagelist
            IntPtr hwndHeader = NativeMethods.SendMessage(new HandleRef(this, Handle), NativeMethods.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            // The header is a separate native window, so it needs its own image list. This needs
            // the list view's handle to exist.
            NativeMethods.SendMessage(new HandleRef(this, hwndHeader), NativeMethods.HDM_SETIMAGELIST, IntPtr.Zero, imageList.Handle);
        }

        /// <summary>
        /// Draws an 8 by 8 triangle outline with system highlight and shadow pens over a magenta
        /// fill, which the image list then treats as transparent.
        /// </summary>
        private static Bitmap GetArrowBitmap(SortOrder sortOrder) {
            Bitmap b = new Bitmap(8, 8);
            Graphics g = Graphics.FromImage(b);
            Pen HighLight = SystemPens.ControlLightLight;
            Pen Shadow = SystemPens.ControlDark;

            // make transparent
            g.FillRectangle(Brushes.Magenta, 0, 0, 8, 8);
            // Ascending has its base along the bottom row and its point at the top. Descending has
            // its base along the top row. Any other order leaves a plain magenta square.
            if (sortOrder == SortOrder.Ascending) {
                g.DrawLine(HighLight, 0, 7, 7, 7);
                g.DrawLine(HighLight, 7, 7, 4, 0);
                g.DrawLine(Shadow, 3, 0, 0, 7);
            }
            else if (sortOrder == SortOrder.Descending) {
                g.DrawLine(HighLight, 4, 7, 7, 0);
                g.DrawLine(Shadow, 3, 7, 0, 0);
                g.DrawLine(Shadow, 0, 0, 7, 0);
            }
            // Only the Graphics is disposed. The bitmap is returned and kept by the image list
            // that receives it.
            g.Dispose();
            return b;
        }

        /// <summary>
        /// Sets or clears the sort arrow on one header column. The format is replaced as a whole,
        /// so the column's alignment has to be rebuilt too.
        /// </summary>
        private void SetHeaderIcon(int columnIndex, SortOrder sortOrder) {
            // Looks up the header window again on every call, from the list view's handle.
            IntPtr hwndHeader = NativeMethods.SendMessage(new HandleRef(this, Handle), NativeMethods.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            HDITEM lvhditem = new HDITEM();
            // At first only the format is marked for change. The unthemed path below adds the
            // image field to the mask.
            lvhditem.mask = (UInt32)NativeMethods.HDI_FORMAT;

            // Get the existing alignment
            ColumnHeader col = Columns[columnIndex];
            // Follows the column's TextAlign. For right-aligned columns, the image is not placed
            // after the text.
            if (col.TextAlign == HorizontalAlignment.Right)
                lvhditem.fmt = HDF_STRING | NativeMethods.HDF_RIGHT;
            else if (col.TextAlign == HorizontalAlignment.Center)
                lvhditem.fmt = HDF_STRING | HDF_BITMAP_ON_RIGHT | NativeMethods.HDF_CENTER;
            else
                lvhditem.fmt = HDF_STRING | HDF_BITMAP_ON_RIGHT | NativeMethods.HDF_LEFT;

            // Are themes enabled
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed()) {
                // Find the appropriate arrow dir and set it
                if (sortOrder == SortOrder.Ascending) {
                    // Themed headers draw their own arrows from these flags. With None, neither
                    // flag is set, which removes any arrow.
                    lvhditem.fmt |= NativeMethods.HDF_SORTUP;
                }
                else if (sortOrder == SortOrder.Descending) {
                    lvhditem.fmt |= NativeMethods.HDF_SORTDOWN;
                }
            }
            else {
                // Load the bitmaps
                if (imageList.Images.Count == 0)
                    LoadHeaderImages();

                // Set the lvhditem fields
                lvhditem.mask |= NativeMethods.HDI_IMAGE;

                // Are we setting the image
                if (sortOrder != SortOrder.None) {
                    // Without themes the bitmaps are used. HDF_IMAGE is set only when there is a
                    // direction, so None hides the image. iImage works out to 0 for Ascending, 1
                    // for Descending and -1 for None.
                    lvhditem.fmt |= NativeMethods.HDF_IMAGE;
                }

                // Set the index to the sortorder
                lvhditem.iImage = ((int)sortOrder) - 1;
            }

            // Set the sort icon
            NativeMethods.SendMessage(new HandleRef(this, hwndHeader),
                                    HDM_SETITEMW,
                                    new IntPtr(columnIndex),
                                    ref lvhditem);
        }

        /// <summary>
        /// LVSCW_AUTOSIZE_USEHEADER as a width tells the native list view to fit each column to the
        /// larger of its header text and its contents.
        /// </summary>
        private void SetColumnWidths() {
            foreach (ExtendedColumnHeader col in columns) {
                col.Width = NativeMethods.LVSCW_AUTOSIZE_USEHEADER;
            }
        }

        /// <devdoc>
        ///     Sets up the columns of the ListView, reading the sizes from the header parameters, and
        ///     creates and populates the subitems.
        /// </devdoc>
        private void CreateSubItems(ListViewItem lvi, object dataItem, int rowNumber, PropertyDescriptorCollection properties) {
            // Fills one item. With AutoGenerateColumns on, it walks every property in order:
            // ImageIndex sets the image, the ValueMember property is skipped, the first remaining
            // property becomes the item text and the rest become subitems. With it off, only
            // column mappings are read. ItemDataBound is raised at the end in both cases.
            if (autoGenerateColumns) {
                // Create headers
                bool firstColumn = false;
                // Counts only displayed properties, so it equals the index of the matching
                // generated column. Example: Id (the ValueMember), Name, ImageIndex, Price gives
                // Name column 0 and Price column 1.
                int colNumber = 0;
                for (int i = 0; i < properties.Count; i++) {
                    if (properties[i].Name.Equals("ImageIndex", StringComparison.OrdinalIgnoreCase)) {
                        object itemValue = DataBindingHelpers.GetItemPropertyValue(dataItem, properties[i].Name, properties);
                        // Non-int values such as a long or a string are ignored, and the item
                        // keeps its current image.
                        if (itemValue is int) {
                            int value = (int)itemValue;
                            lvi.ImageIndex = value;
                        }
                    }
                    else if (properties[i].Name != valueMember) {
                        // The first property that is shown becomes the item's own Text, because
                        // that is what the ListView draws in column 0. Later ones are added as
                        // subitems.
                        object itemValue = DataBindingHelpers.GetItemPropertyValue(dataItem, properties[i].Name, properties);
                        string text = GetFormattedText(colNumber, rowNumber, itemValue, properties);

                        // Main item text
                        if (!firstColumn) {
                            // Special case
                            if (itemValue is bool)
                                lvi.Text = ReformatBool(lvi, null, itemValue, text);
                            else
                                lvi.Text = text;
                            firstColumn = true;
                        }
                        else {
                            // Create 
                            ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();

                            // Special case
                            if (itemValue is bool)
                                lvsi.Text = ReformatBool(lvi, lvsi, itemValue, text);
                            else
                                lvsi.Text = text;

                            lvi.SubItems.Add(lvsi);
                        }
                        // Advanced only for displayed values, so skipped properties do not shift
                        // GetFormattedText onto the wrong column.
                        colNumber++;
                    }
                }
            }
            else {
                // Column 0 supplies the item text, so this branch needs at least one column to be
                // defined.
                string mappingName = columns[0].MappingName;
                // A column with no mapping leaves the item text empty.
                if (mappingName != null) {
                    object itemValue = DataBindingHelpers.GetItemPropertyValue(dataItem, mappingName, properties);
                    string text = GetFormattedText(0, rowNumber, itemValue, properties);

                    if (itemValue is bool)
                        lvi.Text = ReformatBool(lvi, null, itemValue, text);
                    else
                        lvi.Text = text;
                }

                // Check for image
                foreach (PropertyDescriptor prop in properties) {
                    // The image is looked up separately here, because with fixed columns
                    // ImageIndex is not a column.
                    if (prop.Name.Equals("ImageIndex", StringComparison.OrdinalIgnoreCase)) {
                        object itemValue = DataBindingHelpers.GetItemPropertyValue(dataItem, "ImageIndex", properties);
                        if (itemValue is int) {
                            int val = (int)itemValue;
                            lvi.ImageIndex = val;
                        }
                        // Stops after the first match, so a second property spelled differently is
                        // never read.
                        break;
                    }
                }

                // Starts at 1 because column 0 is the item text set above.
                for (int i = 1; i < columns.Count; i++) {
                    string mapping = columns[i].MappingName;
                    // Unmapped columns still get an empty subitem, so later subitems stay under
                    // the right headers.
                    if (mapping != null) {
                        object itemValue = DataBindingHelpers.GetItemPropertyValue(dataItem, mapping, properties);
                        string text = GetFormattedText(i, rowNumber, itemValue, properties);

                        ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                        // The result of ReformatBool is assigned back to text, so lvsi.Text gets
                        // either the glyph text or the unchanged text.
                        if (itemValue is bool)
                            text = ReformatBool(lvi, lvsi, itemValue, text);
                        lvsi.Text = text;
                        lvi.SubItems.Add(lvsi);
                    }
                    else
                        lvi.SubItems.Add(string.Empty);
                }
            }


            // Fire dataBound Event
            ListViewItemEventArgs e = new ListViewItemEventArgs(lvi, dataItem);
            OnItemDataBound(e);
        }

        /// <summary>
        /// Replaces bool text only when it is still exactly the bool's own ToString, True or False.
        /// In that case true becomes the letter a and false becomes empty, and the cell uses an
        /// 11-point Marlett font. Text changed by CellFormatting or a Format, such as Yes, is
        /// returned unchanged.
        /// </summary>
        private string ReformatBool(ListViewItem listViewItem, ListViewItem.ListViewSubItem subItem, object itemValue, string text) {
            bool itemIsTrue = (bool)itemValue;

            // Example: true with no formatting gives "True", which matches, so the cell becomes
            // "a". If a handler returned "Yes", it does not match and the text stays.
            if (text == itemIsTrue.ToString()) {
                // UseItemStyleForSubItems is turned off below so the new font on a single subitem
                // is actually drawn, instead of the item's style applying to every subitem.
                if (itemIsTrue)
                    text = "a";
                else
                    text = string.Empty;

                // Set the font
                if (subItem != null)
                    subItem.Font = new Font("Marlett", 11);
                else
                    listViewItem.Font = new Font("Marlett", 11);

                // Give each box a border
                listViewItem.UseItemStyleForSubItems = false;
            }
            // The cell's new text is returned, and the caller assigns it.
            return text;
        }

        /// <devdoc>
        ///     Creates an item from the dataItem and specified column DisplayIndices.
        /// </devdoc>
        private ListViewItem CreateItem(object dataItem, int rowNumber, PropertyDescriptorCollection properties) {
            // The data object is stored in Tag. SelectedValue, SelectedValues and FindItemByTag
            // all rely on finding it there.
            ListViewItem lvi = new ListViewItem();
            lvi.Tag = dataItem;

            // Set the subitems
            CreateSubItems(lvi, dataItem, rowNumber, properties);
            return lvi;
        }

        /// <summary>
        /// Rebuilds every item from the current list. Nothing happens in design mode or before a
        /// BindingContext exists; OnBindingContextChanged binds again once one is assigned.
        /// </summary>
        private void DataBind() {
            if (BindingContext != null && !this.DesignMode) {
                // Get the currency manager to synch to the binding context
                CurrencyManager cm = (CurrencyManager)BindingContext[dataSource, dataMember];

                // Rebind events
                cm.ItemChanged -= new ItemChangedEventHandler(currencyManager_ItemChanged);
                // Each -= just before its += keeps exactly one subscription per manager, even
                // though DataBind runs on many triggers.
                cm.ItemChanged += new ItemChangedEventHandler(currencyManager_ItemChanged);

                cm.MetaDataChanged -= new EventHandler(currencyManager_MetaDataChanged);
                cm.MetaDataChanged += new EventHandler(currencyManager_MetaDataChanged);

                cm.ListChanged -= new ListChangedEventHandler(currencyManager_ListChanged);
                cm.ListChanged += new ListChangedEventHandler(currencyManager_ListChanged);

                // Old items go first. When the list is empty, any columns are left as they are and
                // only the empty text is updated.
                Items.Clear();
                // Painting is suspended only around the item build, and EndUpdate is called in the
                // same branch, so the two calls always pair.
                if (cm.Count > 0) {
                    BeginUpdate();

                    // This will bind using all properties, including nested public properties
                    PropertyDescriptorCollection properties = cm.GetItemProperties();
                    // A list with rows but no properties adds no items.
                    if (properties.Count > 0) {
                        // Create columns from DataSource
                        if (autoGenerateColumns)
                            CreateColumnsFromDataSource(properties);

                        // Create the new items BEFORE updating the Listview
                        ListViewItem[] lviArray = new ListViewItem[cm.List.Count];
                        // All items are built first and then added with one AddRange. The row
                        // index i is what CellFormatting receives as rowNumber.
                        for (int i = 0; i < cm.List.Count; i++) {
                            object dataItem = cm.List[i];
                            lviArray[i] = CreateItem(dataItem, i, properties);
                        }

                        // Add the new ListViewItem objects to the items collection
                        Items.AddRange(lviArray);
                    }

                    // Only generated columns are auto-sized here.
                    if (autoGenerateColumns)
                        SetColumnWidths();
                    EndUpdate();
                }

                // Off Windows no WM_ERASEBKGND reaches WndProc, so the empty text is shown or
                // hidden here.
                if (!NativeMethods.IsWindows)
                    WmEraseBackground();
            }
        }

        /// <summary>
        /// Returns the formatted column text as text passed through the CellFormatting event
        /// handler.
        /// </summary>
        /// <param name="columnNumber">Column number</param>
        /// <param name="rowNumber">Row number</param>
        /// <param name="itemValue">Item value</param>
        /// <param name="properties">Property collection</param>
        /// <returns>Cell text</returns>
        private string GetFormattedText(int columnNumber, int rowNumber, object itemValue, PropertyDescriptorCollection properties) {
            // Example of the order: with no CellFormatting handler and the column Format N2, the
            // value 1234.5 becomes "{0:N2}" and is shown as 1,234.50 under an en-US culture. A
            // column with no MappingName always yields an empty string.
            string mappingName = columns[columnNumber].MappingName;
            if (mappingName != null) {

                string text;

                // See if we want to use the CellFormatting event
                if (cellFormatting != null) {
                    // The handler receives the raw value with string as the target type, and can
                    // replace Value.
                    ListViewCellFormattingEventArgs listViewCellFormattingEventArgs = new ListViewCellFormattingEventArgs(itemValue, typeof(string), columnNumber, rowNumber);
                    OnCellFormatting(listViewCellFormattingEventArgs);

                    // If the handler leaves Value as a non-string, such as the original number,
                    // normal formatting is used.
                    string formattedText = listViewCellFormattingEventArgs.Value as string;
                    if (formattedText != null) {
                        text = formattedText;
                    }
                    else {
                        text = null;
                    }
                }
                else {
                    text = null;
                }

                // If the user hasn't requested something specific, use our regular formatting
                if (text == null) {
                    string formatString = columns[columnNumber].Format;
                    if (!String.IsNullOrEmpty(formatString)) {
                        // The column Format is wrapped as a composite format item. String.Format
                        // uses the current culture, and a malformed Format throws a
                        // FormatException.
                        string dataFormatString = "{0:" + formatString + "}";
                        text = String.Format(dataFormatString, itemValue);
                    }
                    else {
                        // Null values become an empty cell, not the text "null".
                        if (itemValue == null)
                            text = string.Empty;
                        else {
                            // Convert.ToString formats IConvertible values with the current
                            // culture.
                            text = Convert.ToString(itemValue);
                        }
                    }
                }

                // Return whatever text we found
                return text;
            }
            // Unmapped column: the cell is left blank.
            return string.Empty;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Any change to the extended columns is copied to the native header. A bound list is then
        /// rebuilt so cells follow the new mappings and formats.
        /// </summary>
        private void columns_ListChanged(object sender, EventArgs e) {
            RefreshColumns();
            if (DataSource != null && !this.DesignMode)
                DataBind();
        }

        /// <summary>
        /// Refreshes a single row in place when the manager reports one changed item.
        /// </summary>
        private void currencyManager_ItemChanged(object sender, ItemChangedEventArgs e) {
            // the whole list changed, not only a single row
            if (e.Index == -1) {
                return;
            }

            // Handlers stay attached after DataSource is set to null, so this check stops them
            // from rebuilding rows that no longer have a source.
            if (dataSource != null) {
                // Get the currency manager to synch to the binding context
                CurrencyManager cm = (CurrencyManager)BindingContext[dataSource, dataMember];

                // update a single Item
                ListViewItem lvi = FindItemByTag(cm.List[e.Index]);
                // An item can be missing, for example if it was removed from Items outside
                // binding. In that case nothing is refreshed.
                if (lvi == null)
                    return;
                // Subitems are cleared so CreateSubItems can add them again without doubling the
                // columns.
                lvi.SubItems.Clear();

                PropertyDescriptorCollection properties = cm.GetItemProperties();
                int index = 0;
                // The row number is found again with IndexOf, so CellFormatting sees the item's
                // current position.
                index = cm.List.IndexOf(lvi.Tag);

                CreateSubItems(lvi, lvi.Tag, index, properties);
            }
        }

        /// <summary>
        /// Linear search using the static Equals, which allows null Tags. It returns the first item
        /// whose data object equals the given one, or null if none does.
        /// </summary>
        private ListViewItem FindItemByTag(object dataItem) {
            foreach (ListViewItem item in Items) {
                if (Equals(item.Tag, dataItem))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// A change to the list's properties can change the generated columns and mappings, so the
        /// whole list is rebuilt.
        /// </summary>
        private void currencyManager_MetaDataChanged(object sender, EventArgs e) {
            if (DataSource != null) {
                DataBind();
            }
        }

        /// <summary>
        /// Only an ItemChanged at an unchanged index is patched in place. Every other change type,
        /// such as added, deleted, moved or reset, rebuilds the whole list.
        /// </summary>
        private void currencyManager_ListChanged(object sender, ListChangedEventArgs e) {
            if (DataSource != null) {
                if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex == e.OldIndex) {
                    // Get the currency manager to synch to the binding context
                    CurrencyManager cm = (CurrencyManager)BindingContext[dataSource, dataMember];

                    // update a single Item
                    ListViewItem lvi = FindItemByTag(cm.List[e.OldIndex]);
                    if (lvi == null)
                        return;
                    lvi.SubItems.Clear();

                    PropertyDescriptorCollection properties = cm.GetItemProperties();
                    int index = 0;
                    index = cm.List.IndexOf(lvi.Tag);

                    CreateSubItems(lvi, lvi.Tag, index, properties);
                }
                else {
                    DataBind();
                }
            }
        }
        #endregion

        #region Gui Overrides
        /// <summary>
        /// Toggles the sort on a header click. The same column clicked while ascending becomes
        /// descending; any other click gives ascending. Example: clicking column 2 gives ascending,
        /// clicking it again gives descending, a third click gives ascending, and clicking column 0
        /// gives ascending.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e) {
            // The arrow on the previous column is removed first, even when the same column is
            // clicked again.
            if (sortColumn > -1)
                SetHeaderIcon(sortColumn, SortOrder.None);

            // Set the new sort based on the sortOrder
            sortOrder = sortOrder == SortOrder.Ascending && e.Column == sortColumn
                ? SortOrder.Descending : SortOrder.Ascending;

            // The toggle above compared against the old column, so sortColumn is only updated
            // after it.
            sortColumn = e.Column;

            // No need to set the comparer - the system will call the custom sort comparer if customSort is true.
            if (!customSort)
                ListViewItemSorter = new ListViewItemComparer(Columns[e.Column], sortOrder);
            SetHeaderIcon(e.Column, sortOrder);
            // Base runs last, so ColumnClick handlers already see the new SortColumn and
            // SortOrder.
            base.OnColumnClick(e);
        }

        /// <summary>
        /// Base runs first, so the native work of each message, such as erasing or deleting items,
        /// is done before the label is updated or events are raised.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);

            switch (m.Msg) {
                case NativeMethods.WM_THEMECHANGED:
                    WmThemeChanged();
                    break;

                // Each background erase updates the empty text, so the label follows item adds and
                // removals without its own hooks.
                case NativeMethods.WM_ERASEBKGND:
                    WmEraseBackground();
                    break;

                // After every item has been deleted the list is empty, so the label is shown.
                case NativeMethods.LVM_DELETEALLITEMS:
                    LvmDeleteAllItems();
                    break;

                case NativeMethods.WM_VSCROLL:
                    // The low word of wParam holds the scroll request code; WmVScroll masks it
                    // out.
                    int wParamVScroll = (int)m.WParam;
                    WmVScroll(wParamVScroll);
                    break;

                case NativeMethods.WM_HSCROLL:
                    int wParamHScroll = (int)m.WParam;
                    WmHScroll(wParamHScroll);
                    break;
                case NativeMethods.WM_MOUSEHWHEEL:
                    // The value is read as 64-bit and truncated without overflow checks, so a
                    // pointer-sized wParam with high bits set does not throw on 64-bit.
                    int delta = unchecked((int)m.WParam.ToInt64());
                    WmMouseHWheel(delta);
                    break;
            }
        }

        #region Methods to handle specific window messages

        /// <summary>
        /// If theming is switched off while running, the fallback arrow bitmaps are loaded so that
        /// SetHeaderIcon can still show them. Invalidate repaints with the new theme.
        /// </summary>
        private void WmThemeChanged() {
            // Check if they have support themes and are using an older OS
            if (!ThemeHelpers.IsApplicationThemed() && imageList.Images.Count == 0) {
                LoadHeaderImages();
            }
            Invalidate();
        }

        /// <summary>
        /// Shows the label exactly when there are no items.
        /// </summary>
        private void WmEraseBackground() {
            emptyTextLabel.Visible = Items.Count == 0;
        }

        private void LvmDeleteAllItems() {
            emptyTextLabel.Visible = true;
        }

        /// <summary>
        /// Thumb drags report nTrackPos, the position during the drag; other requests report the
        /// committed nPos. EndScroll is not raised.
        /// </summary>
        private void HandleVScroll(ScrollEventType scrollEventType) {
            SCROLLINFO NativeSCROLLINFO = new SCROLLINFO();
            NativeSCROLLINFO.fMask = NativeMethods.SIF_POS | SIF_TRACKPOS;
            NativeSCROLLINFO.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
            NativeMethods.GetScrollInfo(new HandleRef(this, Handle), NativeMethods.SB_VERT, NativeSCROLLINFO);
            int value = (scrollEventType == ScrollEventType.ThumbPosition || scrollEventType == ScrollEventType.ThumbTrack) ? NativeSCROLLINFO.nTrackPos : NativeSCROLLINFO.nPos;
            if (scrollEventType != ScrollEventType.EndScroll) {
                ScrollEventArgs se = new ScrollEventArgs(scrollEventType, DisplayRectangle.X, value, ScrollOrientation.VerticalScroll);
                OnScroll(se);
            }
        }
        private void WmVScroll(int wParam) {
            // The numeric values of ScrollEventType match the native scroll codes, so the low word
            // converts directly.
            ScrollEventType scrollEventType = (ScrollEventType)(wParam & 0xFFFF);
            HandleVScroll(scrollEventType);
         }

        /// <summary>
        /// Horizontal counterpart of HandleVScroll, reading the horizontal bar instead.
        /// </summary>
        private void HandleHScroll(ScrollEventType scrollEventType) {
            SCROLLINFO NativeSCROLLINFO = new SCROLLINFO();
            NativeSCROLLINFO.fMask = NativeMethods.SIF_POS | SIF_TRACKPOS;
            NativeSCROLLINFO.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
            NativeMethods.GetScrollInfo(new HandleRef(this, Handle), NativeMethods.SB_HORZ, NativeSCROLLINFO);
            int value = (scrollEventType == ScrollEventType.ThumbPosition || scrollEventType == ScrollEventType.ThumbTrack) ? NativeSCROLLINFO.nTrackPos : NativeSCROLLINFO.nPos;
            if (scrollEventType != ScrollEventType.EndScroll) {
                ScrollEventArgs se = new ScrollEventArgs(scrollEventType, DisplayRectangle.X, value, ScrollOrientation.HorizontalScroll);
                OnScroll(se);
            }
        }
        private void WmHScroll(int wParam) {
            ScrollEventType scrollEventType = (ScrollEventType)(wParam & 0xFFFF);
            HandleHScroll(scrollEventType);
        }

        /// <summary>
        /// Handles horizontal mouse wheel notifications since the system doesn't support them itself.
        /// </summary>
        /// <param name="wParam">Message parameter holding the direction/distance of scroll</param>
        private void WmMouseHWheel(int wParam) {
            // The signed wheel distance is in the high word. Example: a high word of 0xFF88
            // becomes -120 once cast to short.
            int delta = (short)(wParam >> 16);

            wheelHDelta += delta;

            // Raises at most one step per message and keeps the rest. Example, with a scroll delta
            // of 120: messages of 40 give 40, then 80, then 120, and only the third raises
            // SmallDecrement, leaving 0.
            if (Math.Abs(wheelHDelta) >= SystemInformation.MouseWheelScrollDelta) {
                if (wheelHDelta > 0) {
                    wheelHDelta -= SystemInformation.MouseWheelScrollDelta;
                    HandleHScroll(ScrollEventType.SmallDecrement);
                }
                else {
                    wheelHDelta += SystemInformation.MouseWheelScrollDelta;
                    HandleHScroll(ScrollEventType.SmallIncrement);
                }
            }
        }
    
        #endregion
        /// <summary>
        /// The native list scrolls through base. This adds a Scroll event for every full step of
        /// wheel movement. Positive deltas, with the wheel turned away from the user, count as
        /// SmallDecrement.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);

            wheelDelta += e.Delta;

            // Only one event is raised per call. Example: a delta of 360 with a step of 120 raises
            // one event and keeps 240 for later calls.
            if (Math.Abs(wheelDelta) >= SystemInformation.MouseWheelScrollDelta) {
                if (wheelDelta > 0) {
                    wheelDelta -= SystemInformation.MouseWheelScrollDelta;
                    HandleVScroll(ScrollEventType.SmallDecrement);
                }
                else {
                    wheelDelta += SystemInformation.MouseWheelScrollDelta;
                    HandleVScroll(ScrollEventType.SmallIncrement);
                }
            }

        }

        /// <summary>
        /// Keeps the label covering the area below the 30-pixel header offset when the control is
        /// resized.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);

            emptyTextLabel.Width = this.Width;
            emptyTextLabel.Height = this.Height - 30;
        }

        /// <summary>
        /// The label follows the control's enabled state. Its back colour switches between Window
        /// and Control to match how the list itself is painted.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e) {
            base.OnEnabledChanged(e);

            // Adjust the label for the enabled settings
            emptyTextLabel.Enabled = this.Enabled;
            if (this.Enabled)
                emptyTextLabel.BackColor = SystemColors.Window;
            else
                emptyTextLabel.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Rebinds before base raises the event, because DataBind does nothing without a
        /// BindingContext and the new one may be the first.
        /// </summary>
        protected override void OnBindingContextChanged(EventArgs e) {
            if (dataSource != null) DataBind();
            base.OnBindingContextChanged(e);
        }

        /// <summary>
        /// Copies on Ctrl+C only, with no other modifier, when the key is released. Each row's
        /// subitems, item text first, are joined with tabs, and rows are separated by CRLF.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) {
            if (e.KeyData == (Keys.Control | Keys.C)) {
                StringBuilder sb = new StringBuilder();

                // Rows are copied in SelectedItems order. Bool cells copy their shown text, which
                // is a or empty.
                foreach (ListViewItem item in SelectedItems) {
                    bool first = true;

                    foreach (ListViewItem.ListViewSubItem subitem in item.SubItems) {
                        if (!first)
                            sb.Append("\t");

                        sb.Append(subitem.Text);

                        first = false;
                    }

                    // SelectedItems is in index order, so only the last selected row is not
                    // followed by a line break.
                    if (item.Index < SelectedItems[SelectedItems.Count - 1].Index)
                        sb.Append("\r\n");
                }
                DataObject objData = new DataObject(sb.ToString());
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(objData, true);
            }
            base.OnKeyUp(e);
        }
        #endregion
    }
}
