/*
 * Draws a LinkLabel whose link covers all of its text as one underlined GDI string, and hands
 * every other case to the base LinkLabel. The whole-text test is repeated in each handler:
 * LinkArea starts at 0, spans Text.Length, and there is at most one link. Mouse down and up set
 * linkActive for the active color, and focus changes trigger repaints for the focus rectangle.
 * Mouse enter and leave swap in the hand cursor and restore the earlier one through savedCursor.
 * OnPaint picks the visited, active or normal color, positions the text vertically by hand, and
 * outlines the measured text when focused.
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
    /// Summary description for ThemedLinkLabel.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(LinkLabel))]
    public class ThemedLinkLabel : System.Windows.Forms.LinkLabel
    {
        /// <summary>
        /// Redeclared with only a getter, so FlatStyle cannot be assigned through a ThemedLinkLabel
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
        /// <summary>
        /// True from a mouse press to its release on a whole-text link. While it is set, OnPaint
        /// uses ActiveLinkColor, unless the link is visited.
        /// </summary>
        private bool linkActive = false;
        /// <summary>
        /// The cursor in use before the mouse entered a whole-text link; restored on leave.
        /// </summary>
        private Cursor savedCursor = null;

        public ThemedLinkLabel()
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
        }
        #endregion

        /// <summary>
        /// The parent's themed background is copied in only when BackColor is exactly
        /// SystemColors.Control. Any other back color is filled by the base class.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsSystemThemed() && BackColor == SystemColors.Control)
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

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // For a whole-text link the active state is set and a repaint is queued, so the text
            // turns ActiveLinkColor while the button is held.
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                linkActive = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Clears the active state and repaints, so the text returns to the visited or normal
            // link color.
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                linkActive = false;
                Invalidate();
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Queues a repaint so OnPaint can add the focus rectangle, provided ShowFocusCues is
            // true.
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                Invalidate();
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // Queues a repaint so the focus rectangle drawn while focused is removed.
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                Invalidate();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // For a single whole-text link, the hand cursor is set directly after the base
            // handler runs.
            base.OnMouseEnter(e);
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                savedCursor = Cursor;
                Cursor = Cursors.Hand;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // This reverses OnMouseEnter; for a single whole-text link the earlier cursor is
            // restored after the base handler runs.
            base.OnMouseLeave(e);
            if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
            {
                Cursor = savedCursor;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (ThemeHelpers.IsCompatibleOS())
            {
                // Links that cover only part of the text are always drawn by base.OnPaint.
                if (LinkArea.Start == 0 && LinkArea.Length == Text.Length)
                {
                    // Calls the override above, so the themed parent background or the base fill
                    // lies under the text. The disabled and multi-link branches below still call
                    // base.OnPaint after this.
                    OnPaintBackground(e);

                    if (LinkArea.Start == 0 && LinkArea.Length == Text.Length && Links.Count <= 1)
                    {
                        if (Enabled)
                        {
                            uint flags = 0;

                            // Unlike ThemedLabel, the vertical DT flags are included here, but the
                            // vertical position is still set by adjusting bounds.top below.
                            switch (TextAlign)
                            {
                                case ContentAlignment.BottomLeft:
                                    flags = NativeMethods.DT_BOTTOM;
                                    break;
                                case ContentAlignment.BottomCenter:
                                    flags = NativeMethods.DT_BOTTOM | NativeMethods.DT_CENTER;
                                    break;
                                case ContentAlignment.BottomRight:
                                    flags = NativeMethods.DT_BOTTOM | NativeMethods.DT_RIGHT;
                                    break;
                                case ContentAlignment.MiddleLeft:
                                    flags = NativeMethods.DT_VCENTER;
                                    break;
                                case ContentAlignment.MiddleCenter:
                                    flags = NativeMethods.DT_VCENTER | NativeMethods.DT_CENTER;
                                    break;
                                case ContentAlignment.MiddleRight:
                                    flags = NativeMethods.DT_VCENTER | NativeMethods.DT_RIGHT;
                                    break;
                                case ContentAlignment.TopLeft:
                                    flags = NativeMethods.DT_LEFT;
                                    break;
                                case ContentAlignment.TopCenter:
                                    flags = NativeMethods.DT_CENTER;
                                    break;
                                case ContentAlignment.TopRight:
                                    flags = NativeMethods.DT_RIGHT;
                                    break;
                            }

                            flags |= 0x50;

                            if (!ShowKeyboardCues)
                            {
                                flags |= NativeMethods.DT_HIDEPREFIX;
                            }

                            RECT bounds = new RECT(ClientRectangle.Left, ClientRectangle.Top,
                                ClientRectangle.Right, ClientRectangle.Bottom);
                            RECT realBounds = bounds;

                            // An underlined copy of Font; its GDI handle is selected for both the
                            // measuring and the drawing call.
                            Font linkFont = new Font(Font, FontStyle.Underline);

                            IntPtr hDC = e.Graphics.GetHdc();
                            HandleRef hRef = new HandleRef(e.Graphics, hDC);
                            HandleRef prevFontRef;

                            HandleRef oldFontRef = new HandleRef(linkFont, linkFont.ToHfont());
                            prevFontRef = new HandleRef(linkFont, NativeMethods.SelectObject(hRef, oldFontRef));

                            // DT_CALCRECT only measures: realBounds is shrunk to the text's size
                            // and keeps the client origin as its top-left.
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

                            // For a client height of 30 and a text height of 13, Middle sets top
                            // to 17 / 2 = 8 and Bottom sets top to 30 - 13 = 17. Top leaves it at
                            // 0.
                            if (vAlign == VerticalAlign.Middle)
                            {
                                bounds.top = bounds.top + ((boundsHeight - realBoundsHeight) / 2);
                            }
                            else if (vAlign == VerticalAlign.Bottom)
                            {
                                bounds.top = bounds.bottom - realBoundsHeight;
                            }

                            NativeMethods.SetBkMode(hRef, 1 /* TRANSPARENT */);
                            COLORREF color = new COLORREF();

                            // A visited link keeps VisitedLinkColor even while pressed. The active
                            // color only applies to an unvisited link, and LinkColor covers the
                            // remaining case.
                            if (LinkVisited)
                            {
                                color.r = VisitedLinkColor.R;
                                color.g = VisitedLinkColor.G;
                                color.b = VisitedLinkColor.B;
                            }
                            else if (linkActive)
                            {
                                color.r = ActiveLinkColor.R;
                                color.g = ActiveLinkColor.G;
                                color.b = ActiveLinkColor.B;
                            }
                            else
                            {
                                color.r = LinkColor.R;
                                color.g = LinkColor.G;
                                color.b = LinkColor.B;
                            }

                            NativeMethods.SetTextColor(hRef, color);
                            NativeMethods.DrawText(hRef, Text, Text.Length, ref bounds, flags);

                            // The previous font is restored before the underlined font's GDI
                            // handle is deleted. The HDC must be released before ControlPaint
                            // draws through Graphics.
                            HandleRef prevFontRef2 = new HandleRef(linkFont, prevFontRef.Handle);
                            NativeMethods.SelectObject(hRef, prevFontRef2);
                            NativeMethods.DeleteObject(oldFontRef);
                            e.Graphics.ReleaseHdc(hDC);

                            if (Focused && ShowFocusCues)
                            {
                                // realBounds starts at the client origin (0, 0), so its right and
                                // bottom are the measured text width and height. These become the
                                // rectangle's size, one pixel taller, clamped to the control. For
                                // example, text 120 by 15 in a 100 by 20 label gives 100 by 16.
                                Rectangle focusRect = new Rectangle(realBounds.left, realBounds.top, realBounds.right, realBounds.bottom + 1);

                                if (focusRect.Width > Width)
                                {
                                    focusRect.Width = Width;
                                }

                                if (focusRect.Height > Height)
                                {
                                    focusRect.Height = Height;
                                }

                                ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
                            }

                            // Returns early so base.OnPaint cannot draw the text a second time;
                            // disabled links are drawn by base.OnPaint.
                            return;
                        }
                        else
                        {
                            // Disabled whole-text links use the base LinkLabel drawing.
                            base.OnPaint(e);
                        }
                    }
                    else
                    {
                        // Reached only when Links holds more than one entry; the base class then
                        // draws them.
                        base.OnPaint(e);
                    }
                }
                else
                {
                    base.OnPaint(e);
                }
            }
            else
            {
                base.OnPaint(e);
            }
        }
    }
}
