using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Data;

namespace TELTANOR.Components.Windows.Forms
{
    //NOTE: Although ExtendedComboBox exploits the .Net ComboBox quite a bit, it also has
    //some plumbing for the underlying native Win32 combo box. As an example of
    //this, .Net does not come with a ReadOnly property for the ComboBox class,
    //but Win32 does. ExtendedComboBox can easily support this.

    /// <summary>
    ///     Significantly enhances the functionality of the standard <see cref="ComboBox" />
    ///     class.
    /// </summary>
    /// <remarks>
    ///     This component can use either an <see cref="ExtendedComboBoxItemCollection">
    ///         extended item
    ///         collection</see> or a list to bind to. There are many other enhancements that allow more control
    ///     over how items are rendered, readonly mode, etc. The <see cref="SelectedValue" />
    ///     returns the tag of the selected extended item. It returns the <b>value</b> of the
    ///     selected item if a list is used.
    /// </remarks>
    [ToolboxBitmap(typeof (ComboBox))]
    public class ExtendedComboBox : ComboBox
    {
        private ImageList imageList;
        private readonly ExtendedComboBoxItemCollection extendedComboBoxItems;
        private EditBalloonToolTip editBalloonToolTip;

        private event EventHandler readOnlyChanged;
        private bool readOnly;
        private bool allowFreeTextEntry = true;
        private string placeHolderText = string.Empty;

        /// <summary>
        ///     Creates a new instance of this class.
        /// </summary>
        public ExtendedComboBox()
        {
            extendedComboBoxItems = new ExtendedComboBoxItemCollection(this);
            extendedComboBoxItems.ListChanged += extendedComboBoxItems_Invalidate;
        }

        /// <summary>
        ///     Raised after the readonly property has changed.
        /// </summary>
        public event EventHandler ReadOnlyChanged
        {
            add { readOnlyChanged += value; }
            remove { readOnlyChanged -= value; }
        }

        /// <summary>
        ///     Raises the <see cref="ReadOnlyChanged" /> event.
        /// </summary>
        protected virtual void OnReadOnlyChanged(EventArgs e)
        {
            if (readOnlyChanged != null)
                readOnlyChanged(this, e);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the text in the edit portion of the combobox
        ///     can be edited.
        /// </summary>
        /// <remarks>
        ///     A <b>true</b> value will leave the combobox enabled but the text in the edit portion
        ///     will be read-only. This is a native win32 implementation, so the control still
        ///     has the standard 3D border, as well as the button. You cannot switch between
        ///     read/write using the <see cref="DropDownStyle" /> property. ReadOnly will
        ///     effect the <see cref="DropDownStyle" /> so that the user can't edit the text.
        /// </remarks>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Controls whether the text in the edit control can be changed or not.")]
        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                // The field is stored even before the handle exists, so OnHandleCreated can apply
                // read-only mode later; without a handle no native call and no ReadOnlyChanged
                // event happen here.
                readOnly = value;
                if (IsHandleCreated)
                {
                    //disable the control if not in DesignMode
                    if (!DesignMode && value)
                        Enabled = false;
                    else
                        Enabled = true;

                    // Enabled = false also disables the child edit window, so its handle is
                    // fetched after the Enabled change and re-enabled below; otherwise the text
                    // would be greyed and not selectable.
                    HandleRef hwndEdit = GetEditHandle();

                    //re-enable the edit control cleared by Enabled = false
                    if (value || Enabled)
                        NativeMethods.EnableWindow(hwndEdit, true);

                    //set the edit control to read-only 207 = EM_SETREADONLY
                    NativeMethods.SendMessage(hwndEdit, 207, new IntPtr(Convert.ToInt32(value)), IntPtr.Zero);

                    // Raised only when a handle exists; a ReadOnly change made before creation
                    // raises no event.
                    OnReadOnlyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     The <see cref="System.Windows.Forms.ImageList" /> that contains the
        ///     <see cref="Image" /> to display.
        /// </summary>
        /// <remarks>
        ///     The image will be drawn next to the item text. The image index used is
        ///     based on the <b>ImageIndex</b> property of the item in the list.
        ///     If the item doesn't have an ImageIndex property, it tries to get either
        ///     an ImageIndex property or field with a different case. So if the
        ///     list item is a class with a public field or property <b>ImageIndex</b>,
        ///     it'll try to use that.
        /// </remarks>
        [Category("Appearance")]
        [Description("The ImageList that contains the image to display next to the items.")]
        [DefaultValue(null)]
        public ImageList ImageList
        {
            get { return imageList; }
            set
            {
                imageList = value;

                // Owner drawing stays on while any item carries a font, because the per-item fonts
                // are only applied in OnDrawItem.
                if (value == null && !extendedComboBoxItems.ContainsFontDefinition())
                    DrawMode = DrawMode.Normal;
                else
                    DrawMode = DrawMode.OwnerDrawFixed;
            }
        }

        /// <summary>
        ///     Overrides System.Windows.Forms.ComboBox.Text because the text from the list
        ///     can and should be used when the mouse goes over a dropdown item. This
        ///     reflects the edit control's text to get the displayed text.
        /// </summary>
        public new string Text
        {
            get
            {
                // When data bound, the edit window's own text is read so that the text shown while
                // hovering over a dropdown item is returned, not the bound value. At most 255
                // characters plus the terminator fit in the 256-char buffer, so longer text is
                // truncated. A DropDownList has no edit window and shows the selected item's text.
                if (DataSource != null && DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    HandleRef hwndEdit = GetEditHandle();
                    var sb = new StringBuilder(256);

                    NativeMethods.GetWindowText(hwndEdit, sb, 256);

                    return sb.ToString();
                }
                else
                    return base.Text;
            }
            set { base.Text = value; }
        }

        /// <summary>
        ///     The extended items in this combobox, which are special items
        ///     that can have ImageIndex's for the images, have an <see cref="System.Drawing.Color" />, etc.
        /// </summary>
        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Localizable(true)]
        [Description("The extended items in the combo box.")]
        [MergableProperty(false)]
        public ExtendedComboBoxItemCollection ExtendedComboBoxItems
        {
            get { return extendedComboBoxItems; }
        }

        /// <summary>
        ///     Overridden, this property is hidden at design time because the ExtendedComboBox
        ///     can automatically switch this value for you dependent on the state of
        ///     the <see cref="ImageList" /> property.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new DrawMode DrawMode
        {
            get { return base.DrawMode; }
            set { base.DrawMode = value; }
        }

        /// <summary>
        ///     Resets the combo box's <see cref="DrawMode" /> dependent on the state
        ///     of the <see cref="ImageList" />.
        /// </summary>
        internal void ResetDrawMode()
        {
            // Unlike the ImageList setter, this ignores item fonts, so items with a Font lose
            // owner drawing once no ImageList is set.
            if (imageList == null)
                base.DrawMode = DrawMode.Normal;
            else
                base.DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        ///     Overridden so that you can still use the SelectedValue, even if you're
        ///     using <see cref="ExtendedComboBoxItem" />'s.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(true)]
        public new object SelectedValue
        {
            get
            {
                if (SelectedItem is ExtendedComboBoxItem)
                {
                    var extendedComboBoxItem = (ExtendedComboBoxItem) SelectedItem;
                    return extendedComboBoxItem.Tag;
                }
                return base.SelectedValue;
            }
            set
            {
                // With extended items, the first item whose Tag equals the value is selected; no
                // match leaves the selection unchanged. An empty extended collection falls back to
                // the base binding lookup.
                if (extendedComboBoxItems.Count > 0)
                    foreach (ExtendedComboBoxItem item in extendedComboBoxItems)
                    {
                        if (Equals(item.Tag, value))
                        {
                            SelectedItem = item;
                            return;
                        }
                    }
                else
                    base.SelectedValue = value;
            }
        }

        /// <summary>
        ///     Indicates whether to allow free text entry when not using DropDownList mode.
        /// </summary>
        [Category("Behavior")]
        [Description("Indicates whether to allow free text entry when not using DropDownList mode.")]
        [DefaultValue(true)]
        public bool AllowFreeTextEntry
        {
            get { return allowFreeTextEntry; }
            set { allowFreeTextEntry = value; }
        }

        /// <summary>
        ///     The greyed-out text to display as a placeholder when no text has been typed.
        /// </summary>
        [Category("Appearance")]
        [Description("The greyed-out placeholder text to display when no value is selected.")]
        [DefaultValue("")]
        public string PlaceHolderText
        {
            get { return placeHolderText; }
            set { placeHolderText = value; }
        }

        /// <summary>
        ///     Retrieves a combox box's COMBOBOXINFO's <i>hwndEdit</i> handle, the window handle
        ///     of the edit/text portion of the control.
        /// </summary>
        private HandleRef GetEditHandle()
        {
            var cbi = new COMBOBOXINFO();
            // cbSize must hold the struct's marshalled size before the call, as Win32 requires for
            // COMBOBOXINFO.
            cbi.cbSize = Marshal.SizeOf(cbi);
            NativeMethods.GetComboBoxInfo(new HandleRef(this, Handle), ref cbi);
            return new HandleRef(this, cbi.hwndEdit);
        }

        /// <summary>
        ///     Handles when the collection changes and populates the list.
        /// </summary>
        private void extendedComboBoxItems_Invalidate(object sender, EventArgs e)
        {
            // Skipped in design mode so the designer-serialized ExtendedComboBoxItems are not
            // duplicated into Items.
            if (!DesignMode)
            {
                // Items is rebuilt wholesale on every list change, so it always mirrors the
                // extended collection in the same order.
                Items.Clear();
                var itemList = new object[extendedComboBoxItems.Count];
                ExtendedComboBoxItem[] items = extendedComboBoxItems.ToArray();
                items.CopyTo(itemList, 0);
                Items.AddRange(itemList);
            }
        }

        /// <summary>
        ///     Overridden version that allows combobox to not index out of bounds.
        /// </summary>
        /// <remarks>
        ///     Setting the selectedIndex when this is databound raises an ArgumentOutOfRangeException.
        ///     This discards those values on if we're bound to a list (DataRow or peer Object).
        /// </remarks>
        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set
            {
                //when the bound list holds more rows than the dropdown, an index beyond the
                //dropdown items is not applied, or it'll hard-throw when rendering
                if (DesignMode || value <= Items.Count - 1 || DataSource == null ||
                    BindingContext[DataSource].Count <= Items.Count)
                    base.SelectedIndex = value;
            }
        }

        /// <summary>
        ///     Override to modify text after DataRow changes. Without this, only the
        ///     peer Object is modified.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            //OnTextChanged behavior is triggered. If we don't do this, the displayed value
            //in the textbox stays the same
            if (DataSource != null)
                base.OnTextChanged(e);
        }

        /// <summary>
        ///     Places native code after the handle has been created via the base class.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The native edit window exists only once the base handle is created, so read-only
            // mode set earlier is applied here.
            base.OnHandleCreated(e);

            //readonly mode
            if (readOnly)
            {
                //disable the control if not in DesignMode
                if (!DesignMode)
                    Enabled = false;

                HandleRef hwndEdit = GetEditHandle();

                //re-enable the edit control cleared by Enabled = false
                NativeMethods.EnableWindow(hwndEdit, true);

                //set the edit control to read-only 207 = EM_SETREADONLY
                NativeMethods.SendMessage(hwndEdit, 207, new IntPtr(Convert.ToInt32(true)), IntPtr.Zero);
            }
        }

        /// <summary>
        ///     Overrides <see cref="ComboBox.OnDrawItem" />
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            //DT_SINGLELINE
            const uint DT_SINGLELINE = 0x20;

            // The disabled background fill uses SystemColors.Control so read-only items look like
            // a disabled control while the edit text stays usable.
            Brush brush;
            //Draw the background of the items.
            //Change the colors based on whether or not the combo box is enabled, and the listitem is selected
            if (Enabled)
                e.DrawBackground();
            else
            {
                // gray background
                brush = new SolidBrush(SystemColors.Control);
                e.Graphics.FillRectangle(brush,
                    e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            }

            // Draw the focus rectangle around the selected item.
            e.DrawFocusRectangle();
            if (e.Index > -1)
            {
                int imageIndex = -1;
                string text;

                object item = Items[e.Index];
                // For DataRowView items the text comes from the DisplayMember column. ImageIndex
                // is used only if that column exists and holds an int.
                if (item is DataRowView)
                {
                    var drv = (DataRowView) Items[e.Index];
                    text = GetItemText(drv);
                    if (drv.DataView.Table.Columns.Contains("ImageIndex"))
                        if (drv["ImageIndex"] is int)
                            imageIndex = (int) drv["ImageIndex"];
                }
                else
                {
                    text = item.ToString();

                    if (item is ExtendedComboBoxItem)
                    {
                        var comboBoxItem = (ExtendedComboBoxItem) item;
                        imageIndex = comboBoxItem.ImageIndex;
                    }
                    else
                    {
                        // find a property
                        PropertyInfo property = item.GetType().GetProperty("ImageIndex",
                            BindingFlags.IgnoreCase | BindingFlags.GetProperty | BindingFlags.Instance |
                            BindingFlags.Public);
                        if (property != null && property.PropertyType == typeof (int))
                            imageIndex = (int) property.GetValue(item, null);
                        else
                        {
                            FieldInfo imageIndexField = item.GetType().GetField("ImageIndex",
                                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                            if (imageIndexField != null && imageIndexField.FieldType == typeof (int))
                                imageIndex = (int) imageIndexField.GetValue(item);
                        }
                    }
                }

                // Draw the image
                if (imageList != null && imageIndex > -1 && imageIndex < imageList.Images.Count)
                {
                    if (Enabled)
                        imageList.Draw(e.Graphics, e.Bounds.X, e.Bounds.Y, imageIndex);
                    else
                    {
                        Image image = imageList.Images[imageIndex];
                        ControlPaint.DrawImageDisabled(e.Graphics, image,
                            e.Bounds.X, e.Bounds.Y, BackColor);
                        image.Dispose();
                    }
                }

                // Re-direct the graphics object to this object
                IntPtr hdc = e.Graphics.GetHdc();
                var hDeviceContext = new HandleRef(e.Graphics, hdc);

                // Set text rendering
                NativeMethods.SetBkMode(hDeviceContext, 1 /* TRANSPARENT */);

                // Set text color
                var colorref = new COLORREF();
                if (Enabled)
                {
                    colorref.r = e.ForeColor.R;
                    colorref.g = e.ForeColor.G;
                    colorref.b = e.ForeColor.B;
                }
                else
                {
                    colorref.r = SystemColors.GrayText.R;
                    colorref.g = SystemColors.GrayText.G;
                    colorref.b = SystemColors.GrayText.B;
                }
                NativeMethods.SetTextColor(hDeviceContext, colorref);
                // Two pixels of padding on each side; with an ImageList, the width is taken off
                // both edges, e.g. bounds 0..200 with 22-wide images gives text from 24 to 176.
                int left = e.Bounds.Left + 2;
                int right = e.Bounds.Right - 2;
                if (imageList != null)
                {
                    left += imageList.ImageSize.Width;
                    right -= imageList.ImageSize.Width;
                }
                var rect = new RECT(left, e.Bounds.Top, right, e.Bounds.Bottom);

                // Draw the text
                if (item is ExtendedComboBoxItem)
                {
                    var aItem = (ExtendedComboBoxItem) item;
                    Font font;
                    font = aItem.Font == null ? Font : aItem.Font;
                    // ToHfont creates a new GDI font each draw, so it is deleted after the old
                    // font is selected back; deleting it while still selected would fail.
                    var fontRef = new HandleRef(font, font.ToHfont());
                    IntPtr fontObject = NativeMethods.SelectObject(hDeviceContext, fontRef);
                    NativeMethods.DrawText(hDeviceContext, text, text.Length, ref rect, DT_SINGLELINE);
                    var oldFontRef = new HandleRef(font, fontObject);
                    NativeMethods.SelectObject(hDeviceContext, oldFontRef);
                    NativeMethods.DeleteObject(fontRef);
                }
                else
                    NativeMethods.DrawText(hDeviceContext, text, text.Length, ref rect, DT_SINGLELINE);

                // Release graphic's back to .Net
                e.Graphics.ReleaseHdc(hdc);
            }
            //hand the draw item over to the base class
            base.OnDrawItem(e);
        }

        /// <summary>
        ///     Overridden in order to deselect the value when the dropdown is in DropDownList mode
        ///     and a new value is set.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The base handles the message first, so the selection it sets can be cleared
            // afterwards.
            base.WndProc(ref m);

            //get the window message as a constant
            //CB_SETEDITSEL = 0x0142 = 322
            const int CB_SETEDITSEL = 0x0142;

            //if not in design mode, and we are not focused (we're initializing) and
            //we've got a databound item and the CB_SETEDITSEL message is being handled
            if (!DesignMode && m.Msg == CB_SETEDITSEL && !Focused && SelectionLength > 0 &&
                DataSource != null)
                SelectionLength = 0;
        }

        /// <summary>
        /// When free text is disallowed, leaving with text that matches no item exactly returns
        /// focus here and shows an error balloon. Placeholder text counts as empty and is allowed.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // DropDownList is excluded because its text can only be a listed entry.
            if (!allowFreeTextEntry && DropDownStyle != ComboBoxStyle.DropDownList &&
                Text != placeHolderText)
                //They didn't select anything
                if (FindStringExact(Text) == -1)
                //no exact match found for text
                {
                    // Focus is pulled back so the user cannot leave until the text matches an
                    // item.
                    Focus();
                    //Let the user know that they have to select a value from the combo box.
                    if (editBalloonToolTip == null)
                    {
                        // create the tooltip
                        editBalloonToolTip = new EditBalloonToolTip();
                        editBalloonToolTip.Icon = BalloonIcon.Error;
                        editBalloonToolTip.Title = "Not allowed";
                    }
                    // shows the tooltip
                    // the length of the tooltip window depends on the text
                    // displayed in the tooltip window
                    editBalloonToolTip.SetToolTip(this, "You must enter or select a value from the list.");
                    SystemSounds.Beep();
                }
        }
    }
}
