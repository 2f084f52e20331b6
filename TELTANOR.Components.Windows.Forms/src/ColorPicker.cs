using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    ///     Component that displays and allows to choose different colors on the
    ///     combobox itself.
    /// </summary>
    [ToolboxBitmap(typeof (ColorPicker), "Resources.ColorPicker.bmp")]
    public class ColorPicker : ExtendedComboBox
    {
        private Container components = null;

        /// <summary>
        ///     The selected <see cref="Color" />
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(KnownColor.AliceBlue)]
        [Description("The selected color.")]
        public Color SelectedColor
        {
            // Casts SelectedValue, the Tag of the selected extended item, which FillColors sets to
            // a KnownColor; with nothing selected or a non-KnownColor Tag this cast throws.
            get { return Color.FromKnownColor((KnownColor) SelectedValue); }
            set
            {
                if (value.IsKnownColor)
                {
                    var knownColor = value.ToKnownColor(); // Get color
                    // Items start at KnownColor 27, so item index = enum value - 27, e.g. value 30
                    // selects item 3.
                    int iPos = (int) knownColor - 27; // 27 first known ordinal (Values>27 and <169)
                    if (iPos >= 0 && iPos < Items.Count)
                        SelectedIndex = iPos;
                }
            }
        }

        /// <summary>
        ///     The style of the combo box.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new ComboBoxStyle DropDownStyle
        {
            get { return base.DropDownStyle; }
            set { base.DropDownStyle = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new object SelectedValue
        {
            get { return base.SelectedValue; }
            set { base.SelectedValue = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { base.SelectedIndex = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new string SelectedText
        {
            get { return base.SelectedText; }
            set { base.SelectedText = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        ///     Builds this descendant ComboBox.
        /// </summary>
        public ColorPicker()
        {
            // This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
            // Layout is suspended while 141 items are added and the style changed, so the list is
            // not laid out once per change.
            SuspendLayout();

            // Fill list
            FillColors();

            // Don't allow combo changes
            DropDownStyle = ComboBoxStyle.DropDownList;

            // Select the first one
            SelectedIndex = 0;

            ResumeLayout(false);
        }

        #region Designer/Visual Studio code

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method to support Designer/Visual Studio
        ///     DO NOT MODIFY.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion

        /// <summary>
        ///     Fill all the possible color values.
        /// </summary>
        private void FillColors()
        {
            // Crear arreglo de imagenes a partir de Colors
            var imageList = new ImageList();
            imageList.ColorDepth = ColorDepth.Depth24Bit;
            imageList.ImageSize = new Size(22, 16);
            BeginUpdate();
            var fore = new SolidBrush(Color.Black); // Black is the color of the border
            var p = new Pen(fore, 1.0f);
            // 141 entries cover KnownColor values 27 through 167, and each item's ImageIndex
            // equals its loop index, so image i matches item i.
            for (int iCnt = 0; iCnt < 141; iCnt++)
            {
                // 22 Pixels of width and 16 pixels of Heigth
                var image = new Bitmap(22, 16);
                Graphics g = Graphics.FromImage(image);
                var knownColor = (KnownColor) iCnt + 27; // First known ordinal (Values>27 and <169) 
                Color actColor = Color.FromKnownColor(knownColor);
                var brush = new SolidBrush(actColor);
                // A 16x10 black outline at (2,2) with a 15x9 fill inside it; the 22x16 image
                // leaves space on the right before the text.
                g.DrawRectangle(p, 2, 2, 16, 10);
                g.FillRectangle(brush, 3, 3, 15, 9);
                // Add to values    
                imageList.Images.Add(image);

                var colorItem = new ExtendedComboBoxItem(); // Create new Value
                colorItem.Text = actColor.Name;
                colorItem.Tag = knownColor;
                colorItem.ImageIndex = iCnt;
                Items.Add(colorItem); // Add Item to combo
            }

            // Assign Image list
            ImageList = imageList;
            EndUpdate();
        }
    }
}
