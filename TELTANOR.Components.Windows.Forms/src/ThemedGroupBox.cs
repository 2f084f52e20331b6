/*
 * Draws a group box frame and caption through the visual styles API when the application is
 * themed, and through an etched 3D border with GDI text otherwise. The theme handle for the
 * "Button" class is opened lazily on the first themed paint and kept in hTheme. OnPaint, WndProc
 * and Dispose share that handle: a theme change closes and zeroes it so the next paint reopens it,
 * and Dispose closes it. Both paint paths measure the caption with GDI first. They then clear a
 * strip behind the caption so the frame line does not run through it, and draw the text from x =
 * 9.
 */
namespace TELTANOR.Components.Windows.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using Microsoft.Win32;
    using System.Runtime.InteropServices;

    /// <summary>
    /// GroupBox class
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(GroupBox), "TELTANOR.Components.Windows.Forms.ThemedGroupBox.bmp")]
    public class ThemedGroupBox : System.Windows.Forms.GroupBox
    {
        /// <summary>
        /// Theme handle from OpenThemeData. IntPtr.Zero means no handle is open yet, or it was
        /// closed after a theme change; OnPaint then draws the classic frame unless it can open a
        /// new one.
        /// </summary>
        private IntPtr hTheme;

        /// <summary>
        /// Redeclared with only a getter, so code holding a ThemedGroupBox reference can read
        /// FlatStyle but not assign it; the value still comes from the base GroupBox.
        /// </summary>
        [Category("Appearance"), DefaultValue(FlatStyle.Standard)]
        public new FlatStyle FlatStyle
        {
            get
            {
                return base.FlatStyle;
            }
        }

        private System.ComponentModel.Container components = null;

        public ThemedGroupBox()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the GroupBox and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false
        /// to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handle is zero when no themed paint has run or after WmThemeChanged closed
                // it, so CloseThemeData is only called on a handle that is open.
                if (hTheme != IntPtr.Zero)
                {
                    HandleRef hRef = new HandleRef(this, hTheme);
                    NativeMethods.CloseThemeData(hRef);
                }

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
        /// When the application is themed, the parent's themed background is drawn over the whole
        /// client area instead of the solid back color, so the box blends into a themed parent. The
        /// HDC is released straight away, because the Graphics object cannot be used while its HDC
        /// is held.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed())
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
            // The handle is opened only once per theme, and later paints reuse hTheme until
            // WM_THEMECHANGED or Dispose closes it. If the OS or theme check fails, or
            // OpenThemeData returns zero, the classic branch below runs.
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed() && hTheme == IntPtr.Zero)
            {
                hTheme = NativeMethods.OpenThemeData(new HandleRef(this, Handle), "Button");
            }

            if (hTheme == IntPtr.Zero)
            {
                // The frame starts half a font height down, so its top edge runs through the
                // middle of the caption. For example, Font.Height 16 gives offset 8 and a border
                // rectangle from y 8 with height Height - 8.
                int offset = Font.Height/2;
                Rectangle boundsRect = new Rectangle(0, offset, Width, Height - offset);
                ControlPaint.DrawBorder3D(e.Graphics, boundsRect, Border3DStyle.Etched);

                if (Text != null && Text.Length > 0)
                {
                    // The caption is measured with GDI: the ToHfont handle is selected into the
                    // HDC, GetTextExtentPoint32 fills extent, and the previous font is selected
                    // back. The HDC is then released so that FillRectangle can use the Graphics
                    // object.
                    IntPtr hDC = e.Graphics.GetHdc();

                    HandleRef hRef = new HandleRef(e.Graphics, hDC);
                    IntPtr hFont = Font.ToHfont();
                    HandleRef hRefFont = new HandleRef(Font, hFont);
                    HandleRef hRefPrevFont = new HandleRef(Font, NativeMethods.SelectObject(hRef, hRefFont));
                    Size extent = new Size();
                    NativeMethods.GetTextExtentPoint32(hRef, Text, Text.Length, ref extent);
                    NativeMethods.SelectObject(hRef, hRefPrevFont);
                    e.Graphics.ReleaseHdc(hDC);

                    // Blanks the frame line behind the caption with the control color. With
                    // extent.Width 50 the patch covers x 7 to 60, which leaves two pixels on each
                    // side of the text drawn from x 9 to 58.
                    Rectangle TextRect = new Rectangle(7, 0, extent.Width + 4, extent.Height);
                    SolidBrush brush = new SolidBrush(SystemColors.Control);
                    e.Graphics.FillRectangle(brush, TextRect);

                    // A new HDC is needed because the earlier one was released for FillRectangle;
                    // the same GDI font handle is selected into it again.
                    hDC = e.Graphics.GetHdc();
                    hRef = new HandleRef(e.Graphics, hDC);
                    hRefPrevFont = new HandleRef(Font, NativeMethods.SelectObject(hRef, hRefFont));

                    // The transparent background mode is passed here, so DrawText does not
                    // overwrite the patch with an opaque background.
                    NativeMethods.SetBkMode(hRef, 1 /* TRANSPARENT */);

                    Rectangle TextRect2 = new Rectangle(9, 0, extent.Width + 9, extent.Height);
                    uint flags = NativeMethods.DT_SINGLELINE | NativeMethods.DT_LEFT;

                    // Enabled text is drawn by GDI DrawText. Afterwards the previous font is
                    // selected back before the font handle is deleted, because a GDI object should
                    // not be deleted while it is still selected into a DC.
                    if (Enabled)
                    {
                        NativeMethods.DrawText(hRef, Text, Text.Length, ref TextRect2, flags);
                        HandleRef hRefPrevFont2 = new HandleRef(Font, hRefPrevFont.Handle);
                        NativeMethods.SelectObject(hRef, hRefPrevFont2);
                        NativeMethods.DeleteObject(hRefFont);
                        e.Graphics.ReleaseHdc(hDC);
                    }
                    else
                    {
                        // GDI work for disabled text is finished first: the font is restored, its
                        // handle deleted and the HDC released. The GDI+ DrawString calls below
                        // cannot run while the HDC is held.
                        HandleRef prevFontRef = new HandleRef(Font, hRefPrevFont.Handle);
                        NativeMethods.SelectObject(hRef, prevFontRef);
                        NativeMethods.DeleteObject(hRefFont);
                        e.Graphics.ReleaseHdc(hDC);

                        SolidBrush grayBrush = new SolidBrush(SystemColors.GrayText);
                        SolidBrush hlBrush = new SolidBrush(SystemColors.HighlightText);
                        StringFormat sf = StringFormat.GenericTypographic;
                        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                        // Draw highlighted text first.
                        Rectangle hlRect = TextRect2;
                        // A highlight copy offset one pixel down and right sits under the gray
                        // text, which gives the embossed look of disabled text.
                        hlRect.X += 1;
                        hlRect.Y += 1;
                        e.Graphics.DrawString(Text, Font, hlBrush, hlRect, sf);

                        // Draw grayed text atop hightlighted text.
                        e.Graphics.DrawString(Text, Font, grayBrush, TextRect2, sf);
                    }
                }

            }
            else
            {
                // Passed to the native call as left, top, right and bottom, so Height is the
                // bottom edge.
                Rectangle boundsRect = new Rectangle(0, Font.Height/2, Width, Height);
                // paintRect is the visible clip area with X, Y, Width and Height each rounded up
                // by Math.Ceiling, so 10.2 becomes 11. It is passed to DrawThemeBackground as its
                // clip rectangle.
                RectangleF clipRect = e.Graphics.VisibleClipBounds;
                int partState = Enabled ? NativeMethods.GBS_NORMAL : NativeMethods.GBS_DISABLED;
                Rectangle paintRect = new Rectangle((int)Math.Ceiling(clipRect.X), (int)Math.Ceiling(clipRect.Y), (int)Math.Ceiling(clipRect.Width), (int)Math.Ceiling(clipRect.Height));
                IntPtr hDC = e.Graphics.GetHdc();
                HandleRef hRef = new HandleRef(e.Graphics, hDC);
                HandleRef hThemeRef = new HandleRef(this, hTheme);

                // The areas of direct ThemedLabel, ThemedCheckBox and ThemedLinkLabel children are
                // removed from the HDC's clip region, so the frame is not painted over them.
                // ThemedLabel and ThemedLinkLabel draw a copy of the parent background themselves.
                foreach (Control child in Controls)
                {
                    if (child is ThemedLabel || child is ThemedCheckBox || child is ThemedLinkLabel)
                    {
                        NativeMethods.ExcludeClipRect(hRef, child.Left, child.Top, child.Right, child.Bottom);
                    }
                }

                // Draws the themed group box frame into boundsRect. Only the pixels that lie
                // inside both paintRect and the reduced clip region change.
                NativeMethods.DrawThemeBackground(hThemeRef, hRef, NativeMethods.BP_GROUPBOX, partState, ref boundsRect, ref paintRect);

                if (Text != null && Text.Length > 0)
                {
                    IntPtr hFont = Font.ToHfont();
                    HandleRef hFontRef = new HandleRef(Font, hFont);
                    HandleRef prevFontRef = new HandleRef(Font, NativeMethods.SelectObject(hRef, hFontRef));
                    Size extent = new Size();
                    NativeMethods.GetTextExtentPoint32(hRef, Text, Text.Length, ref extent);

                    // The parent background is drawn over the frame behind the caption, starting
                    // at x 7 and extent.Width + 11 wide. This opens a gap in the frame line for
                    // the text.
                    Rectangle backRect = new Rectangle(7, 0, extent.Width + 11, extent.Height);
                    HandleRef handleRef = new HandleRef(this, Handle);
                    NativeMethods.DrawThemeParentBackground(handleRef, hRef, ref backRect);

                    Rectangle textRect = new Rectangle(9, 0, extent.Width + 11, extent.Height);
                    int flags = NativeMethods.DT_SINGLELINE | NativeMethods.DT_LEFT;

                    if (Enabled)
                    {
                        // A length of -1 tells DrawThemeText that the string is null-terminated;
                        // the two branches differ only in the enabled or disabled state.
                        NativeMethods.DrawThemeText(hThemeRef, hRef, NativeMethods.BP_GROUPBOX, NativeMethods.GBS_NORMAL, Text, -1, flags, 0, ref textRect);
                    }
                    else
                    {
                        NativeMethods.DrawThemeText(hThemeRef, hRef, NativeMethods.BP_GROUPBOX, NativeMethods.GBS_DISABLED, Text, -1, flags, 0, ref textRect);
                    }

                    // The previous font is restored before the font handle is deleted, and the
                    // single HDC from this branch is released once, after all native drawing.
                    HandleRef prevFontRef2 = new HandleRef(Font, prevFontRef.Handle);
                    NativeMethods.SelectObject(hRef, prevFontRef2);
                    NativeMethods.DeleteObject(hFontRef);
                }

                e.Graphics.ReleaseHdc(hDC);
            }
        }

        /// <summary>
        /// The base class handles the message first, and WM_THEMECHANGED additionally drops the
        /// cached theme.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch (m.Msg)
            {
                case NativeMethods.WM_THEMECHANGED:
                    WmThemeChanged();
                    break;
            }
        }

        /// <summary>
        /// Closing and zeroing hTheme makes the next OnPaint open a handle for the new theme, and
        /// Invalidate queues that repaint.
        /// </summary>
        private void WmThemeChanged()
        {
            if (hTheme != IntPtr.Zero)
            {
                HandleRef hRef = new HandleRef(this, hTheme);
                NativeMethods.CloseThemeData(hRef);
                hTheme = IntPtr.Zero;
            }

            Invalidate();
        }
    }
}
