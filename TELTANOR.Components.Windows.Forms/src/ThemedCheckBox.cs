using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace TELTANOR.Components.Windows.Forms {
    /// <summary>
    /// Themed check box.
    /// </summary>
    [ToolboxBitmap( typeof( ThemedCheckBox ), "ThemedCheckBox.bmp" )]
    public class ThemedCheckBox : System.Windows.Forms.CheckBox {
        /// <summary>
        /// Without a setter FlatStyle cannot be changed through this property, and the designer
        /// does not serialize it.
        /// </summary>
        [DefaultValue( FlatStyle.Standard )]
        [Category( "Appearance" )]
        new public FlatStyle FlatStyle { get { return base.FlatStyle; } }

        #region localvars
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private IntPtr hTheme = IntPtr.Zero;

        private CheckBoxState checkBoxState = CheckBoxState.Normal;
        private bool isMouseDown = false;
        private bool isMouseOver = false;
        private bool isKeyDown = false;

        private enum CheckBoxState {
            Normal = 0,
            Hot = 1,    // mouse is hovering over the checkbox
            Pressed = 2,
            Disabled = 3
        }

        private enum VerticalAlign {
            Top,
            Middle,
            Bottom
        }
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ThemedCheckBox() {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the control.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                // CloseThemeData is called only on the disposing path, so a handle still open when
                // the finalizer runs is not closed here.
                if( hTheme != IntPtr.Zero ) {
                    HandleRef handleRef = new HandleRef( this, hTheme );
                    NativeMethods.CloseThemeData( handleRef );
                }
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

        protected override void OnPaintBackground( PaintEventArgs e ) {
            if( ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed() ) {
                // With a themed control we need to draw the control's parent background
                // over which we'll then draw our control.

                IntPtr hdc = e.Graphics.GetHdc();
                HandleRef handleRef = new HandleRef( e.Graphics, hdc );
                Rectangle rect = this.ClientRectangle;
                HandleRef handleRefWnd = new HandleRef( this, this.Handle );

                NativeMethods.DrawThemeParentBackground( handleRefWnd, handleRef, ref rect );

                e.Graphics.ReleaseHdc( hdc );
            } else {
                base.OnPaintBackground( e );
            }
        }

        protected override void OnMouseEnter( EventArgs e ) {
            base.OnMouseEnter( e );

            isMouseOver = true;
            // A held Space key keeps the pressed look while the mouse moves over the control.
            if( !isKeyDown ) {
                checkBoxState = CheckBoxState.Hot;
                this.Invalidate();
            }
        }

        protected override void OnMouseMove( MouseEventArgs e ) {
            base.OnMouseMove( e );

            if( isMouseDown ) {
                // While the button is held, leaving DisplayRectangle shows the hot state and
                // re-entering shows pressed again, so the look follows where the release would
                // land.
                if( this.DisplayRectangle.Contains( e.X, e.Y ) ) {
                    checkBoxState = CheckBoxState.Pressed;
                } else {
                    checkBoxState = CheckBoxState.Hot;
                }

                this.Invalidate();
            }
        }

        protected override void OnMouseLeave( EventArgs e ) {
            base.OnMouseLeave( e );

            isMouseOver = false;
            checkBoxState = CheckBoxState.Normal;
            this.Invalidate();
        }

        protected override void OnMouseDown( MouseEventArgs e ) {
            base.OnMouseDown( e );

            // Only capture mouse down events if it is over our control.
            if( isMouseOver ) {
                isMouseDown = true;
                checkBoxState = CheckBoxState.Pressed;
                this.Invalidate();
            }
        }

        protected override void OnMouseUp( MouseEventArgs e ) {
            isMouseDown = false;

            // After release the state depends on focus, not on whether the pointer is still over
            // the control.
            if( this.Focused ) {
                checkBoxState = CheckBoxState.Hot;
            } else {
                checkBoxState = CheckBoxState.Normal;
            }

            this.Invalidate();

            base.OnMouseUp( e );
        }

        protected override void OnKeyDown( KeyEventArgs e ) {
            if( e.KeyCode == Keys.Space ) {
                // Don't draw pressed state if the mouse button is already down.
                // Because the mouse would have been used to set focus.
                if( !isMouseDown ) {
                    isKeyDown = true;
                    checkBoxState = CheckBoxState.Pressed;
                    this.Invalidate();
                }
            }

            base.OnKeyDown( e );
        }

        protected override void OnKeyUp( KeyEventArgs e ) {
            if( e.KeyCode == Keys.Space ) {
                isKeyDown = false;

                if( isMouseOver ) {
                    checkBoxState = CheckBoxState.Hot;
                } else {
                    checkBoxState = CheckBoxState.Normal;
                }

                this.Invalidate();
            }

            base.OnKeyUp( e );
        }

        protected override void OnEnabledChanged( EventArgs e ) {
            if( this.Enabled ) {
                // The hover check comes before the press check, so a pointer that is over the
                // control shows hot even with the button still down.
                if( isMouseOver ) {
                    checkBoxState = CheckBoxState.Hot;
                } else if( isMouseDown ) {
                    checkBoxState = CheckBoxState.Pressed;
                } else {
                    checkBoxState = CheckBoxState.Normal;
                }
            } else {
                checkBoxState = CheckBoxState.Disabled;
            }

            this.Invalidate();
            base.OnEnabledChanged( e );
        }

        protected override void OnPaint( PaintEventArgs e ) {
            if( ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed() &&
                hTheme == IntPtr.Zero ) {
                // The theme handle is opened lazily on first paint and kept until disposal or
                // WM_THEMECHANGED; reading Handle here forces the window handle to exist.
                HandleRef handleRef = new HandleRef( this, this.Handle );
                hTheme = NativeMethods.OpenThemeData( handleRef, "Button" );
            }

            // A zero handle means either the OS or application is not themed or OpenThemeData
            // failed; both fall back to classic drawing.
            if( hTheme == IntPtr.Zero ) {
                #region Standard mode
                // Draw a standard checkbox.
                base.OnPaintBackground( e );

                // Create a rectangle for the checkbox and text.
                Rectangle checkBounds = this.ClientRectangle;
                // Draw the checkbox.
                PaintStandardCheckBox( e.Graphics, checkBounds );

                // Check to see if we should draw the text.
                if( this.Text != null && this.Text.Length > 0 ) {
                    // Get a new device context and wrap it in a HandleRef
                    IntPtr hdc = e.Graphics.GetHdc();
                    HandleRef handleRefHdc = new HandleRef( e.Graphics, hdc );

                    Rectangle textBounds = this.ClientRectangle;
                    // In standard mode the text starts 18px right of the 13px classic box, and
                    // the width is reduced by the same 18px so the text stays in the client area.
                    textBounds.X += 18;
                    textBounds.Width -= 18;

                    // Combine cases in the alignment statement where both horizontal and vertical
                    // alignment are specified by "stealing" a pixel from the size of the
                    // control and using that for padding in a specific direction.  The two are of
                    // equal size (13px) so there is no need to account for the horizontal/vertical.
                    if( this.TextAlign == ContentAlignment.TopLeft ||
                        this.TextAlign == ContentAlignment.TopCenter ||
                        this.TextAlign == ContentAlignment.TopRight ) {
                        // Move down by 1px and keep the original size of the control.
                        textBounds.Y += 1;
                    } else if( this.TextAlign == ContentAlignment.BottomLeft ||
                        this.TextAlign == ContentAlignment.BottomCenter ||
                        this.TextAlign == ContentAlignment.BottomRight ) {
                        // Subtract 2px from the bottom and keep the original location.
                        textBounds.Height -= 2;
                    }

                    if( this.Enabled ) {
                        // Control is enabled.

                        // Paint the text.
                        Rectangle focusRect = PaintText( handleRefHdc, textBounds );

                        // Release the HDC.
                        e.Graphics.ReleaseHdc( hdc );

                        // Draw focus rectangle.
                        if( this.Focused && this.ShowFocusCues ) {
                            ControlPaint.DrawFocusRectangle( e.Graphics, focusRect );
                        }
                    } else {
                        // Control is not enabled.

                        // Release the HDC.
                        e.Graphics.ReleaseHdc( hdc );

                        // Paint the text.
                        PaintTextDisabled( e.Graphics, textBounds );
                    }
                    #endregion
                }
            } else {
                #region Themed mode
                // Draw a themed checkbox.
                this.OnPaintBackground( e );

                // Create a rectangle for the checkbox and text.
                Rectangle checkBounds = this.ClientRectangle;
                // The themed box is drawn in a 14px-wide strip at the left edge and the text
                // starts at x = 16, leaving a 2px gap; PaintText receives the width reduced by the
                // same 16px.
                checkBounds.Width = 14;

                // Get a new device context and wrap it in a HandleRef
                IntPtr hdc = e.Graphics.GetHdc();
                HandleRef handleRefHdc = new HandleRef( e.Graphics, hdc );

                // Draw the checkbox.
                PaintThemedCheckBox( handleRefHdc, checkBounds );

                // Check to see if we should draw the text.
                if( base.Text != null && base.Text.Length > 0 ) {
                    Rectangle textBounds = this.ClientRectangle;
                    textBounds.X = 16;
                    textBounds.Width -= 16;

                    // The HDC stays acquired across PaintThemedCheckBox and PaintText so both
                    // native calls draw on one device context; every path through this block must
                    // release it exactly once.
                    Rectangle focusRect = PaintText( handleRefHdc, textBounds );

                    // Release the HDC.
                    e.Graphics.ReleaseHdc( hdc );

                    // Draw focus rectangle.
                    if( this.Enabled && this.Focused && this.ShowFocusCues ) {
                        ControlPaint.DrawFocusRectangle( e.Graphics, focusRect );
                    }
                } else {
                    // Release the HDC.
                    e.Graphics.ReleaseHdc( hdc );
                }
                #endregion
            }
        }

        private void PaintThemedCheckBox( HandleRef hdcHandleRef, Rectangle rect ) {
            int stateId = 0;
            RECT bounds;
            RECT cliprect;
            HandleRef handleRef;

            // The nine state ids come from crossing the three CheckState values with the four
            // hover, press and disabled states.
            CheckState cBState = base.CheckState;

            if( cBState == CheckState.Checked ) {
                switch( checkBoxState ) {
                    case CheckBoxState.Normal:
                        stateId = (int)PButton.CHECKED;
                        break;
                    case CheckBoxState.Disabled:
                        stateId = (int)PButton.CHECKEDDISABLED;
                        break;
                    case CheckBoxState.Hot:
                        stateId = (int)PButton.CHECKEDHOT;
                        break;
                    case CheckBoxState.Pressed:
                        stateId = (int)PButton.CHECKEDPRESSED;
                        break;
                    default:
                        break;
                }
            } else if( cBState == CheckState.Unchecked ) {
                switch( checkBoxState ) {
                    case CheckBoxState.Normal:
                        stateId = (int)PButton.UNCHECKED;
                        break;
                    case CheckBoxState.Disabled:
                        stateId = (int)PButton.UNCHECKEDDISABLED;
                        break;
                    case CheckBoxState.Hot:
                        stateId = (int)PButton.UNCHECKEDHOT;
                        break;
                    case CheckBoxState.Pressed:
                        stateId = (int)PButton.UNCHECKEDPRESSED;
                        break;
                    default:
                        break;
                }
            } else if( cBState == CheckState.Indeterminate ) {
                switch( checkBoxState ) {
                    case CheckBoxState.Normal:
                        stateId = (int)PButton.MIXED;
                        break;
                    case CheckBoxState.Disabled:
                        stateId = (int)PButton.MIXEDDISABLED;
                        break;
                    case CheckBoxState.Hot:
                        stateId = (int)PButton.MIXEDHOT;
                        break;
                    case CheckBoxState.Pressed:
                        stateId = (int)PButton.MIXEDPRESSED;
                        break;
                    default:
                        break;
                }
            }

            // bounds and cliprect start equal, but only bounds is moved by the alignment below, so
            // the glyph is clipped to the 14px strip passed in.
            bounds = new RECT( rect.Left, rect.Top, rect.Right, rect.Bottom );
            cliprect = new RECT( rect.Left, rect.Top, rect.Right, rect.Bottom );

            // The checkbox needs to be aligned vertically so that it always sits next
            // to the text.
            ContentAlignment matchContentAlignment = this.TextAlign;
            if( matchContentAlignment == ContentAlignment.TopLeft ||
                matchContentAlignment == ContentAlignment.TopCenter ||
                matchContentAlignment == ContentAlignment.TopRight ) {
                // These cases require the checkbox be aligned along the top.
                bounds.top = 1;
                // Top alignment fixes the glyph to rows 1 to 14, matching the one-pixel offset the
                // text gets in standard mode.
                bounds.bottom = 14;

            } else if( matchContentAlignment == ContentAlignment.BottomLeft ||
                matchContentAlignment == ContentAlignment.BottomCenter ||
                matchContentAlignment == ContentAlignment.BottomRight ) {
                // These cases require the checkbox be aligned along the bottom.
                bounds.top = bounds.bottom - 16;
            }
            // By default if none of the cases above are met than the checkbox
            // is centered by DrawThemeBackground.

            // Draw themed checkbox
            handleRef = new HandleRef( this, this.hTheme );
            // The PButton value picks the part and stateId the visual state; stateId stays 0 if
            // neither switch matches, which leaves the state choice to the theme.
            NativeMethods.DrawThemeBackground( handleRef, hdcHandleRef, (int)PButton.CHECKBOX, stateId, ref bounds, ref cliprect );
        }

        private void PaintTextDisabled( Graphics gfx, Rectangle textRectangle ) {
            gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            StringFormat sf = StringFormat.GenericTypographic;
            switch( this.TextAlign ) {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    sf.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    sf.Alignment = StringAlignment.Far;
                    break;
                default:
                    break;
            }

            if( this.ShowKeyboardCues ) {
                sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
            } else {
                sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;
            }

            // Align rectangle
            VerticalAlign verticalAlign = VerticalAlign.Top;

            switch( this.TextAlign ) {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    verticalAlign = VerticalAlign.Middle;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    verticalAlign = VerticalAlign.Bottom;
                    break;
                default:
                    break;
            }

            // Measures the text
            SizeF textSize = gfx.MeasureString( this.Text, this.Font, new SizeF( (float)textRectangle.Width, (float)textRectangle.Height ), sf );

            // Round up to an integer because text will be drawn with whole pixels
            int cy = -1;
            // MeasureString returns a fractional height; rounding up keeps bottom-aligned text
            // from being clipped by a partial pixel. For example 13.2 becomes 14.
            cy = (int)Math.Ceiling( textSize.Height );

            // Now align the rectangle with the text
            if( verticalAlign == VerticalAlign.Middle ) {
                // Middle alignment centres the measured height; a 20px rectangle with 14px text
                // moves Y down by 3.
                textRectangle.Y = textRectangle.Y + (textRectangle.Height - cy) / 2;
            } else if( verticalAlign == VerticalAlign.Bottom ) {
                textRectangle.Y = textRectangle.Bottom - cy;
            }

            // Draw the text.
            SolidBrush disabledBrush = new SolidBrush( System.Drawing.SystemColors.GrayText );
            SolidBrush whiteBrush = new SolidBrush( System.Drawing.SystemColors.HighlightText );

            // Disabled text is embossed: the highlight colour is drawn 1px right and down first,
            // then the grey text on top, so the grey covers all but the lower-right edge.
            Rectangle shiftedTextRectangle = textRectangle;
            shiftedTextRectangle.X += 1;
            shiftedTextRectangle.Y += 1;

            gfx.DrawString( this.Text, this.Font, whiteBrush, shiftedTextRectangle, sf );
            gfx.DrawString( this.Text, this.Font, disabledBrush, textRectangle, sf );
        }

        private Rectangle PaintText( HandleRef hdcHandleRef, Rectangle textRectangle ) {
            uint format = 0;

            // Set horizontal alignment.
            ContentAlignment matchContentAlignment = this.TextAlign;
            switch( matchContentAlignment ) {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    format = DrawTextFlags.LEFT;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    format = DrawTextFlags.CENTER;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    format = DrawTextFlags.RIGHT;
                    break;
                default:
                    break;
            }

            // Wrap words and draw without clipping.
            format |= DrawTextFlags.WORDBREAK | DrawTextFlags.NOCLIP;

            // Process ampersands.
            if( !this.ShowKeyboardCues ) {
                format |= DrawTextFlags.HIDEPREFIX;
            }

            // Select the font.
            IntPtr hLogFont = this.Font.ToHfont();
            HandleRef handleRefFont = new HandleRef( this.Font, hLogFont );
            IntPtr hFontPrevious = NativeMethods.SelectObject( hdcHandleRef, handleRefFont );

            // Get initial text bounds.
            RECT textBounds = new RECT( textRectangle.Left, textRectangle.Top, textRectangle.Right, textRectangle.Bottom );
            RECT preferredTextBounds = textBounds;

            // Measure the preferred text size.
            NativeMethods.DrawText( hdcHandleRef, base.Text, base.Text.Length, ref preferredTextBounds, format | DrawTextFlags.CALCRECT );

            int boundsHeight = textBounds.bottom - textBounds.top;
            int preferredTextHeight = preferredTextBounds.bottom - preferredTextBounds.top;

            VerticalAlign verticalAlign = VerticalAlign.Top;
            matchContentAlignment = this.TextAlign;
            switch( matchContentAlignment ) {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    verticalAlign = VerticalAlign.Middle;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    verticalAlign = VerticalAlign.Bottom;
                    break;
                default:
                    break;
            }

            if( verticalAlign == VerticalAlign.Middle ) {
                textBounds.top = textBounds.top + (boundsHeight - preferredTextHeight) / 2;
            } else if( verticalAlign == VerticalAlign.Bottom ) {
                // Bottom alignment can give a top above the rectangle when the text is taller than
                // it; NOCLIP lets that text still be drawn.
                textBounds.top = textBounds.bottom - preferredTextHeight;
            }

            // The transparent background mode is passed to SetBkMode so DrawText leaves the parent
            // background painted earlier visible.
            NativeMethods.SetBkMode( hdcHandleRef, 1 /* TRANSPARENT */ );

            COLORREF textColor = new COLORREF();
            if( this.Enabled ) {
                // COLORREF takes only RGB, so any alpha in ForeColor is dropped.
                textColor.r = this.ForeColor.R;
                textColor.g = this.ForeColor.G;
                textColor.b = this.ForeColor.B;
            } else {
                textColor.r = System.Drawing.SystemColors.GrayText.R;
                textColor.g = System.Drawing.SystemColors.GrayText.G;
                textColor.b = System.Drawing.SystemColors.GrayText.B;
            }

            NativeMethods.SetTextColor( hdcHandleRef, textColor );
            NativeMethods.DrawText( hdcHandleRef, this.Text, this.Text.Length, ref textBounds, format );

            HandleRef handleRefFontPrev = new HandleRef( this.Font, hFontPrevious );
            // The previous font is selected back before DeleteObject, since GDI cannot delete a
            // font that is still selected into a DC.
            NativeMethods.SelectObject( hdcHandleRef, handleRefFontPrev );
            NativeMethods.DeleteObject( handleRefFont );

            // Draw the focus rectangle.
            Rectangle focusRectangle = new Rectangle(
                textBounds.left - 1,
                textBounds.top - 1,
                (preferredTextBounds.right - preferredTextBounds.left) + 2,
                (preferredTextBounds.bottom - preferredTextBounds.top) + 2 );

            // Align the focus rectangle differently with different modes.
            matchContentAlignment = base.TextAlign;
            if( matchContentAlignment == ContentAlignment.MiddleLeft ||
                matchContentAlignment == ContentAlignment.TopLeft ||
                matchContentAlignment == ContentAlignment.BottomLeft ) {

                // Nothing to do, default alignment is top to left.
            } else if( matchContentAlignment == ContentAlignment.MiddleCenter ||
                matchContentAlignment == ContentAlignment.TopCenter ||
                matchContentAlignment == ContentAlignment.BottomCenter ) {

                // Shift the right the difference between preferred size and drawn text
                // divided by 2.
                focusRectangle.X += ((textBounds.right - textBounds.left) - (preferredTextBounds.right - preferredTextBounds.left)) / 2;
            } else if( matchContentAlignment == ContentAlignment.MiddleRight ||
                matchContentAlignment == ContentAlignment.TopRight ||
                matchContentAlignment == ContentAlignment.BottomRight ) {

                // Shift the focus rectangle to the right by the difference in preferred width
                // and drawing area width.
                focusRectangle.X += (textBounds.right - textBounds.left) - (preferredTextBounds.right - preferredTextBounds.left);

                // Resize the rectangle.
                focusRectangle.Width -= 1;
            }

            // Align the focus rectangle by row position.
            matchContentAlignment = base.TextAlign;
            if( matchContentAlignment == ContentAlignment.TopLeft ||
                matchContentAlignment == ContentAlignment.TopCenter ||
                matchContentAlignment == ContentAlignment.TopRight ) {

                // Move the focus rectangle down by 1px and resize it to 1px smaller.
                focusRectangle.Y += 1;
                focusRectangle.Height -= 1;
            } else if( matchContentAlignment == ContentAlignment.BottomLeft ||
                matchContentAlignment == ContentAlignment.BottomCenter ||
                matchContentAlignment == ContentAlignment.BottomRight ) {

                // Resize the height by 1px making it 1px smaller.
                focusRectangle.Height -= 1;
            }

            // Adjust for non-standard mode
            if( hTheme == IntPtr.Zero ) {
                // Standard mode gains 1px of height, and 2px for bottom alignment, to offset the
                // 2px taken from the text height in OnPaint.
                focusRectangle.Height += 1;

                if( this.TextAlign == ContentAlignment.BottomLeft ||
                    this.TextAlign == ContentAlignment.BottomCenter ||
                    this.TextAlign == ContentAlignment.BottomRight ) {

                    focusRectangle.Height += 1;
                }
            }

            // Restrict focus rectangle bounds to a valid region.
            if( focusRectangle.Y < base.ClientRectangle.Y ) {
                focusRectangle.Y = base.ClientRectangle.Y;
            }
            if( focusRectangle.Height > base.ClientRectangle.Height ) {
                focusRectangle.Height = base.ClientRectangle.Height;
            }
            if( focusRectangle.Width > textRectangle.Width + 1 ) {
                focusRectangle.Width = textRectangle.Width + 1;
            }

            return focusRectangle;
        }

        private void PaintStandardCheckBox( Graphics gfx, Rectangle bounds ) {
            bounds.X = 0;

            // Align the checkbox vertically next to the text.
            ContentAlignment matchContentAlignment = this.TextAlign;
            if( matchContentAlignment == ContentAlignment.TopLeft ||
                matchContentAlignment == ContentAlignment.TopCenter ||
                matchContentAlignment == ContentAlignment.TopRight ) {

                // Shift 1px down.
                bounds.Y = 1;
            } else if( matchContentAlignment == ContentAlignment.MiddleLeft ||
                matchContentAlignment == ContentAlignment.MiddleCenter ||
                matchContentAlignment == ContentAlignment.MiddleRight ) {

                // Center the checkbox using the height by 13 px.
                bounds.Y = (bounds.Height - 13) / 2;
            } else if( matchContentAlignment == ContentAlignment.BottomLeft ||
                matchContentAlignment == ContentAlignment.BottomCenter ||
                matchContentAlignment == ContentAlignment.BottomRight ) {

                // Place the checkbox 16px above the bottom.
                bounds.Y = bounds.Height - 16;
            }

            // Ensure the rectangle is a 13px square.
            bounds.Width = 13;
            bounds.Height = 13;

            // Set the control appearance.
            ButtonState checkedState = ButtonState.Normal;
            if( checkBoxState == CheckBoxState.Disabled ) {
                checkedState = ButtonState.Inactive;
            } else if( checkBoxState == CheckBoxState.Pressed ) {
                checkedState = ButtonState.Pushed;
            }

            // Add checked/indeterminate states if necessary.
            if( base.CheckState == CheckState.Checked || base.CheckState == CheckState.Indeterminate ) {
                // Indeterminate also sets Checked, so a disabled or pressed mixed box keeps both
                // flags.
                checkedState |= ButtonState.Checked;
            }

            // Now draw the checkbox.
            if( this.CheckState == CheckState.Indeterminate ) {
                // A mixed box is drawn with DrawMixedCheckBox; DrawCheckBox would show it as a
                // plain check.
                ControlPaint.DrawMixedCheckBox( gfx, bounds, checkedState );
            } else {
                ControlPaint.DrawCheckBox( gfx, bounds, checkedState );
            }
        }

        protected override void WndProc( ref Message m ) {
            base.WndProc( ref m );

            // The base handler runs first, then the cached theme is dropped so the next OnPaint
            // reopens it against the new theme, or stays in standard mode if theming is now off.
            if( m.Msg == NativeMethods.WM_THEMECHANGED ) {
                WmThemeChanged();
            }
        }

        private void WmThemeChanged() {
            if( hTheme != IntPtr.Zero ) {
                HandleRef handleRef = new HandleRef( this, this.hTheme );
                NativeMethods.CloseThemeData( handleRef );
                // Resetting to zero is what makes OnPaint open the theme data again; without it a
                // closed handle would be reused.
                hTheme = IntPtr.Zero;
            }
            this.Invalidate();
        }
    }
}
