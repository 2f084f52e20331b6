/*
 * Paints label text through GDI DrawText on compatible systems and leaves other systems to the
 * base Label. When the system is themed, OnPaintBackground copies the parent's themed background
 * into the label instead of filling its back color. Enabled text is first measured with
 * DT_CALCRECT, then moved down by hand to match the vertical part of TextAlign, and drawn
 * transparently in ForeColor. Disabled text is drawn with GDI+ as a one-pixel-offset highlight
 * copy under gray text.
 */
namespace TELTANOR.Components.Windows.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Summary description for ThemedLabel.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(Label))]
    public class ThemedLabel : System.Windows.Forms.Label
    {
        /// <summary>
        /// Redeclared with only a getter, so FlatStyle cannot be assigned through a ThemedLabel
        /// reference; reads return the base value.
        /// </summary>
        [Category("Appearance"), DefaultValue(FlatStyle.Standard)]
        public new FlatStyle FlatStyle
        {
            get
            {
                return base.FlatStyle;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ThemedLabel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// On a themed system the parent's themed background fills the whole client area, so the
        /// label looks transparent over a themed container. The HDC is released before the Graphics
        /// object is used again.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsSystemThemed())
            {
                IntPtr hDC = e.Graphics.GetHdc();

                Rectangle clientRect = ClientRectangle;
                NativeMethods.DrawThemeParentBackground(new HandleRef(this, Handle), new HandleRef(e.Graphics, hDC), ref clientRect);

                e.Graphics.ReleaseHdc(hDC);
            }
            else
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the OS check gates custom text drawing; whether a theme is active is not tested
            // here.
            if (ThemeHelpers.IsCompatibleOS())
            {
                if (Enabled)
                {
                    // Maps the horizontal part of TextAlign to one DT flag. A value outside the
                    // nine named cases leaves flags at 0.
                    uint flags = 0;

                    switch (TextAlign)
                    {
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.MiddleLeft:
                        case ContentAlignment.TopLeft:
                            flags = NativeMethods.DT_LEFT;
                            break;
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.TopCenter:
                            flags = NativeMethods.DT_CENTER;
                            break;
                        case ContentAlignment.BottomRight:
                        case ContentAlignment.MiddleRight:
                        case ContentAlignment.TopRight:
                            flags = NativeMethods.DT_RIGHT;
                            break;
                    }

                    flags |= 0x50;

                    // With keyboard cues off, DT_HIDEPREFIX still treats an ampersand as a
                    // mnemonic marker but hides its underline.
                    if (!ShowKeyboardCues)
                    {
                        flags |= NativeMethods.DT_HIDEPREFIX;
                    }

                    RECT bounds = new RECT(ClientRectangle.Left, ClientRectangle.Top,
                        ClientRectangle.Right, ClientRectangle.Bottom);
                    // realBounds is the copy that gets measured; bounds keeps the full client
                    // rectangle until its top is shifted below.
                    RECT realBounds = bounds;

                    IntPtr hDC = e.Graphics.GetHdc();
                    HandleRef hRef = new HandleRef(e.Graphics, hDC);
                    HandleRef oldFontRef = new HandleRef(Font, Font.ToHfont());
                    HandleRef prevFontRef = new HandleRef(Font, NativeMethods.SelectObject(hRef, oldFontRef));
                    // With DT_CALCRECT, DrawText only resizes realBounds to the space the text
                    // needs and draws nothing.
                    NativeMethods.DrawText(hRef, Text, Text.Length, ref realBounds, flags | NativeMethods.DT_CALCRECT);
                    int boundsHeight = bounds.bottom - bounds.top;
                    int realBoundsHeight = realBounds.bottom - realBounds.top;
                    VerticalAlign vAlign = VerticalAlign.Top;

                    switch (TextAlign)
                    {
                        case ContentAlignment.MiddleLeft:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.MiddleRight:
                            vAlign = VerticalAlign.Middle;
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            vAlign = VerticalAlign.Bottom;
                            break;
                    }

                    // For a client height of 40 and a measured text height of 16, Middle sets top
                    // to (40 - 16) / 2 = 12 and Bottom sets top to 40 - 16 = 24. Top leaves it at
                    // 0. Integer division drops an odd pixel.
                    if (vAlign == VerticalAlign.Middle)
                    {
                        bounds.top = bounds.top + ((boundsHeight - realBoundsHeight) / 2);
                    }
                    else if (vAlign == VerticalAlign.Bottom)
                    {
                        bounds.top = bounds.bottom - realBoundsHeight;
                    }

                    // Transparent mode keeps the background from OnPaintBackground under the
                    // glyphs. The COLORREF takes only the red, green and blue parts of ForeColor,
                    // so alpha is dropped.
                    NativeMethods.SetBkMode(hRef, 1);
                    COLORREF color = new COLORREF();
                    color.r = ForeColor.R;
                    color.g = ForeColor.G;
                    color.b = ForeColor.B;
                    NativeMethods.SetTextColor(hRef, color);
                    NativeMethods.DrawText(hRef, Text, Text.Length, ref bounds, flags);

                    // The previous font is selected back before the GDI font handle is deleted,
                    // and the HDC is released last.
                    HandleRef prevFontRef2 = new HandleRef(Font, prevFontRef.Handle);
                    NativeMethods.SelectObject(hRef, prevFontRef2);
                    NativeMethods.DeleteObject(oldFontRef);
                    e.Graphics.ReleaseHdc(hDC);

                    return;
                }

                #region GDI+ code for drawing disabled text.
                // Disabled text is drawn with GDI+. Only the horizontal part of TextAlign is
                // applied to the StringFormat, and its line alignment is not set here.
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                StringFormat sf = StringFormat.GenericTypographic;

                switch (TextAlign)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.TopLeft:
                        sf.Alignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.TopCenter:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.BottomRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.TopRight:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                // Both settings treat an ampersand as a mnemonic marker; Show underlines the next
                // character and Hide does not.
                if (ShowKeyboardCues)
                {
                    sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
                }
                else
                {
                    sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;
                }

                SolidBrush grayBrush = new SolidBrush(SystemColors.GrayText);
                SolidBrush hlBrush = new SolidBrush(SystemColors.HighlightText);

                // Draw highlighted text first.
                Rectangle hlRect = ClientRectangle;
                // The highlight copy one pixel down and right, with gray text drawn over it,
                // produces the embossed disabled look.
                hlRect.X += 1;
                hlRect.Y += 1;
                e.Graphics.DrawString(Text, Font, hlBrush, hlRect, sf);

                // Draw grayed text atop hightlighted text.
                e.Graphics.DrawString(Text, Font, grayBrush, ClientRectangle, sf);
                #endregion
            }
            else
            {
                base.OnPaint(e);
            }
        }
    }
}
