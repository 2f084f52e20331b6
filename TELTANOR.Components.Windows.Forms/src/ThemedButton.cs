/*
 * Paints a push button itself, using the visual-styles theme when the OS and application support
 * it and a hand-drawn 3D look otherwise. OnPaint opens the "Button" theme handle lazily and picks
 * a path based on whether that handle is zero. Both paths then add the image, GDI-drawn text, an
 * optional drop-down arrow and the focus rectangle. Mouse and keyboard handlers write
 * themedButtonState and invalidate; the paint methods first reconcile that state with Enabled,
 * IsDefault and Focused before drawing it. A theme change closes the handle so the next paint
 * reopens it, and Dispose closes it too.
 */
using System.Runtime.InteropServices;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
  [ToolboxBitmap(typeof(ThemedButton), "ThemedButton.bmp")]
  public class ThemedButton : System.Windows.Forms.Button
  {
    /// <summary>
    /// Theme handle for the "Button" class; zero selects the hand-drawn path and also turns on the
    /// one-pixel pressed offset for the image and text.
    /// </summary>
    private IntPtr hTheme;
    private System.ComponentModel.Container components = null; // required by Windows Forms

    /// <summary>
    /// Written by the input handlers and corrected on each paint by PaintStandardButton or
    /// PaintThemedButton, so the drawn state can differ from what a handler stored.
    /// </summary>
    private ThemedButtonState themedButtonState = ThemedButtonState.Normal;
    /// <summary>
    /// Set only when a press starts while the pointer is over the button, and cleared on mouse up;
    /// while set, Space key handling is bypassed.
    /// </summary>
    private bool isMouseDown = false;
    private bool isMouseOver = false;
    /// <summary>
    /// Set while Space holds the button pressed; it stops OnMouseEnter from replacing the pressed
    /// state with Hot.
    /// </summary>
    private bool isKeyDown = false;
    private bool isDropDown = false;

    public ThemedButton()
    {
      InitializeComponent();
    }

    #region "Dispose"

    protected override void Dispose(bool disposing)
    {
      if(disposing)
      {
        if(hTheme != IntPtr.Zero)
        {
          // This local HandleRef shadows the field and keeps this button alive across the native
          // call.
          HandleRef hTheme = new HandleRef (this, this.hTheme);
       	  NativeMethods.CloseThemeData(hTheme);
        }

    	  if (components != null) 
    	  {
    		  components.Dispose();
    	  }
      }
      base.Dispose( disposing );
    }

    #endregion

    #region Component Designer generated code
    private void InitializeComponent()
    { 
      // Required by the Windows Form Designer
      components = new System.ComponentModel.Container();
    }
    #endregion

    #region OnPaint
    protected override void OnPaint(PaintEventArgs e)
    {
      // call theme version if needed
      if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed() &&
        hTheme == IntPtr.Zero)
      {
        // Theme data is requested only while the handle is zero and theming is available, so a
        // failed open leaves the standard path in use and is retried on the next paint.
        HandleRef hwndHandleRef = new HandleRef(this, this.Handle);
        hTheme = NativeMethods.OpenThemeData(hwndHandleRef, "Button");
      }

      if (hTheme == IntPtr.Zero)
      {
        Rectangle bounds = this.ClientRectangle;

        PaintStandardButton(e.Graphics, bounds);

        PaintImage(e.Graphics, bounds);

        // PaintText works through GDI, so a device context is taken from the Graphics and released
        // before any further GDI+ drawing.
        if (this.Text != null && this.Text.Length > 0)
        {
          IntPtr hdc = e.Graphics.GetHdc();
          HandleRef hdcHandleRef = new HandleRef(e.Graphics, hdc);
          
          // offset text to line up against button
          Rectangle textRectangle = bounds;
          // A 3-pixel inset on every side: a 75x23 button gets a text rectangle at (3,3) sized
          // 69x17.
          textRectangle.X += 3;
          textRectangle.Y += 3;
          textRectangle.Width -= 6;
          textRectangle.Height -= 6;
          PaintText(hdcHandleRef, textRectangle);
          
          e.Graphics.ReleaseHdc(hdc);
        }

        // paint drop down arrow
        if (isDropDown)
        {
          // The arrow is the Marlett glyph for "6" at the button's font size, placed 4 pixels from
          // the right edge and centered vertically; it is grayed when the button is disabled.
          Font arrowFont = new System.Drawing.Font("Marlett", this.Font.Size);
          SizeF arrowSize = e.Graphics.MeasureString("6", arrowFont);

          Brush brush;
          if (Enabled)
            brush = System.Drawing.SystemBrushes.ControlText;
          else
            brush = System.Drawing.SystemBrushes.FromSystemColor(System.Drawing.SystemColors.GrayText);

          e.Graphics.DrawString("6", arrowFont, brush, this.Width - 4 - arrowSize.Width, ((this.Height - arrowSize.Height) / 2));
        }

        // draw focus ring correctly
        if (this.Enabled && this.Focused && this.ShowFocusCues)
        {
          // for standard button we set the focuse rect here
          Rectangle focusRect = new Rectangle(4, 4, this.Width - 8, this.Height - 8);
          // Drawn only when the button is enabled, focused and showing focus cues; the standard
          // path insets it by 4 pixels on each side, the themed path by 3.
          ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
        }
      }
      else
      {
        Rectangle bounds = this.ClientRectangle;

        // The theme API draws into an HDC, which must be released before the Graphics is used
        // again for the fill and the image below.
        IntPtr hdc = e.Graphics.GetHdc();
        HandleRef hdcHandleRef = new HandleRef(e.Graphics, hdc);
        
        PaintThemedButton(hdcHandleRef, bounds);

        e.Graphics.ReleaseHdc(hdc);

        // draw background pixels instead of writing over edges of button since the theme's
        // rectangle is not the same as the buttons
        if (this.BackColor != SystemColors.Control)
        {
          // Tints only the area inset by 5 pixels, so the themed edges stay visible: a 75x23
          // button gets a fill at (5,5) sized 65x13.
          SolidBrush backBrush = new SolidBrush(this.BackColor);
          e.Graphics.FillRectangle(backBrush, this.ClientRectangle.X + 5, this.ClientRectangle.Y + 5,
            this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 10);
        }

        PaintImage(e.Graphics, this.ClientRectangle);

        if (this.Text != null && this.Text.Length > 0)
        {
          // offset text to line up against button
          Rectangle textRectangle = this.ClientRectangle;
          textRectangle.X += 3;
          textRectangle.Y += 3;
          textRectangle.Width -= 6;
          textRectangle.Height -= 6;

          // A second HDC is taken because the first was released for the GDI+ fill and image
          // drawing in between.
          hdc = e.Graphics.GetHdc();
          hdcHandleRef = new HandleRef(e.Graphics, hdc);
          PaintText(hdcHandleRef, textRectangle);
          e.Graphics.ReleaseHdc(hdc);
        }

        // paint drop down arrow
        if (this.isDropDown)
        {
          Font arrowFont = new System.Drawing.Font("Marlett", this.Font.Size);
          SizeF arrowSize = e.Graphics.MeasureString("6", arrowFont);

          Brush brush;
          if (Enabled)
            brush = System.Drawing.SystemBrushes.ControlText;
          else
            brush = System.Drawing.SystemBrushes.FromSystemColor(System.Drawing.SystemColors.GrayText);

          e.Graphics.DrawString("6", arrowFont, brush, this.Width - 4 - arrowSize.Width, ((this.Height - arrowSize.Height) / 2));
        }

        // draw focus ring correctly
        if (this.Enabled && this.Focused && this.ShowFocusCues)
        {
          // for theme version we set the focus rectangle here
          Rectangle focusRect = new Rectangle(3, 3, this.Width - 6, this.Height - 6);
          ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
        }
      }
    }
    #endregion

    #region "Paint"

    private void PaintImage(Graphics g, Rectangle bounds)
    {
			// draw image
			if (this.Image != null)
			{
				// Horizontal position is 6 pixels in for left alignments, centered for center
				// alignments, and 4 pixels from the right for right alignments or any other value;
				// a centered 16-pixel image on a 75-pixel button lands at x 29.
				int x;
				switch(this.ImageAlign)
				{
					case ContentAlignment.MiddleLeft :
					case ContentAlignment.BottomLeft :
					case ContentAlignment.TopLeft:
						x = 4 + 2;
						break;
					case ContentAlignment.MiddleCenter :
					case ContentAlignment.BottomCenter :
					case ContentAlignment.TopCenter:
						x = (bounds.Width - this.Image.Width) / 2;
						break;
					case ContentAlignment.BottomRight :
					case ContentAlignment.MiddleRight :
					case ContentAlignment.TopRight:
					default :
						x = bounds.Width - this.Image.Width - 4;
						break;
				}

        // Vertical position uses a 4-pixel top or bottom margin; bounds.Width and Height serve as
        // offsets from zero, matching the client rectangle's origin.
        int y;
        switch (this.ImageAlign)
        {
          case ContentAlignment.TopLeft:
          case ContentAlignment.TopCenter:
          case ContentAlignment.TopRight:
            y = 4;
            break;
          case ContentAlignment.MiddleLeft:
          case ContentAlignment.MiddleCenter:
          case ContentAlignment.MiddleRight:
            y = (bounds.Height - this.Image.Height) / 2;
            break;
          case ContentAlignment.BottomLeft:
          case ContentAlignment.BottomCenter:
          case ContentAlignment.BottomRight:
          default:
            y = bounds.Height - this.Image.Height - 4;
            break;
        }

				// image is offset +1 x +1 when button pressed
        if (hTheme == IntPtr.Zero)
				{
					// Only the hand-drawn path shifts a pressed image; the theme supplies its own
					// pressed look.
					if (this.themedButtonState == ThemedButtonState.Pressed)
					{
						x += 1;
						y += 1;
					}
				}

				// Disabled images are drawn grayed against BackColor.
				if (this.Enabled)
					g.DrawImage(this.Image, x, y);
				else
					ControlPaint.DrawImageDisabled(g, this.Image, x, y, this.BackColor);
			}
    }

    /// <summary>
    /// Reconciles the stored state, then draws either a flat pushed border or a raised bevel, and
    /// finally a frame when the button is default or focused. The if-else chain applies at most one
    /// correction per paint: disabled wins first; an enabled default button that is not pressed or
    /// hot becomes Default; a re-enabled button returns to Normal; and Default is dropped once the
    /// button is neither default nor focused.
    /// </summary>
    private void PaintStandardButton(Graphics g, Rectangle bounds)
    {
      // check button state
      if (!this.Enabled)
        this.themedButtonState = ThemedButtonState.Disabled;
      else if (this.IsDefault && themedButtonState != ThemedButtonState.Pressed &&
        themedButtonState != ThemedButtonState.Hot)
        this.themedButtonState = ThemedButtonState.Default;
      else if (this.themedButtonState == ThemedButtonState.Disabled && this.Enabled)
        this.themedButtonState = ThemedButtonState.Normal;
      else if (this.themedButtonState == ThemedButtonState.Default && !this.IsDefault && !this.Focused)
        this.themedButtonState = ThemedButtonState.Normal;

      // convert to ButtonState
      ButtonState buttonState = new ButtonState();

      // The zero value is ButtonState.Normal, which the Normal, Hot and Default states all keep;
      // only Pressed and Disabled change it.
      if (this.themedButtonState == ThemedButtonState.Default)
        buttonState = ButtonState.Normal;
      else if (this.themedButtonState == ThemedButtonState.Disabled)
        buttonState = ButtonState.Inactive;
      else if (this.themedButtonState == ThemedButtonState.Hot)
        buttonState = ButtonState.Normal;
      else if (this.themedButtonState == ThemedButtonState.Pressed)
        buttonState = ButtonState.Pushed;

      // Default or focused buttons are drawn one pixel in from the top-left, so the frame drawn at
      // the end fits around them.
      bool moveBounds = this.IsDefault || this.Focused ||
        (this.themedButtonState == ThemedButtonState.Default ||
        this.themedButtonState == ThemedButtonState.Pressed);

      // offset bounds for off button painting
      if (moveBounds)
      {
        bounds.X += 1;
        bounds.Y += 1;
        bounds.Width -= 1;
        bounds.Height -= 1;
      }

      if (buttonState == System.Windows.Forms.ButtonState.Pushed)
      {
        // draw a simple border when pushed
        Rectangle dotRect = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        // The pushed look replaces the bevel with a single ControlDark outline and a background
        // fill just inside it.
        ControlPaint.DrawBorder(g, dotRect, System.Drawing.SystemColors.ControlDark, System.Windows.Forms.ButtonBorderStyle.Solid);

        // fill background for pushed state
        SolidBrush backBrush = new SolidBrush(this.BackColor);
        g.FillRectangle(backBrush, bounds.X + 1, bounds.Y + 1, bounds.Width - 3, bounds.Height - 3);
      }
      else
      {
        // draw a nice button look
        g.DrawLine(System.Drawing.SystemPens.ControlLightLight, 
          bounds.X, bounds.Y, bounds.Width - 2, bounds.Y);
        g.DrawLine(System.Drawing.SystemPens.ControlLight,
          bounds.X + 1, bounds.Y + 1, bounds.Width - 3, bounds.Y + 1);

        g.DrawLine(System.Drawing.SystemPens.ControlLightLight,
          bounds.X, bounds.Y + 1, bounds.X, bounds.Height - 2);
        g.DrawLine(System.Drawing.SystemPens.ControlLight,
          bounds.X + 1, bounds.Y + 2, bounds.X + 1, bounds.Height - 3);

        // The bevel uses bounds.Width and Height as its right and bottom coordinates. A focused
        // 75x23 button, shifted to X 1 with width 74, gets its bottom shadow at y 21 and its right
        // shadow at x 73, which leaves the outer pixel ring at rows 0 and 22 and columns 0 and 74
        // for the frame.
        g.DrawLine(System.Drawing.SystemPens.ControlDarkDark,
          bounds.X, bounds.Height - 1, bounds.Width - 1, bounds.Height - 1);
        g.DrawLine(System.Drawing.SystemPens.ControlDark,
          bounds.X + 1, bounds.Height - 2, bounds.Width - 2, bounds.Height - 2);

        g.DrawLine(System.Drawing.SystemPens.ControlDarkDark,
          bounds.Width - 1, bounds.Y, bounds.Width - 1, bounds.Height - 2);
        g.DrawLine(System.Drawing.SystemPens.ControlDark,
          bounds.Width - 2, bounds.Y + 1, bounds.Width - 2, bounds.Height - 3);

        // fill background
        Color buttonBackgroundColor = g.GetNearestColor(this.BackColor);
        // GetNearestColor maps BackColor to the closest color the device can show before the face
        // is filled.
        SolidBrush backBrush = new SolidBrush(buttonBackgroundColor);
        // The face fill starts 2 pixels in; subtracting bounds.X and Y from the width and height
        // keeps a shifted face inside the bevel.
        g.FillRectangle(backBrush, bounds.X + 2, bounds.Y + 2, 
          bounds.Width - bounds.X - 4, bounds.Height - bounds.Y - 4);
      }

      // draw focus ring correctly
      if (moveBounds)
      {
        // Bounds are restored to the full client area before the WindowFrame rectangle is drawn
        // around it.
        bounds.X -= 1;
        bounds.Y -= 1;
        bounds.Width += 1;
        bounds.Height += 1;
        g.DrawRectangle(System.Drawing.SystemPens.WindowFrame, bounds.X, bounds.Y,
          bounds.Width - 1, bounds.Height - 1);
      }
    }

    /// <summary>
    /// Reconciles the state the same way PaintStandardButton does, maps it to a push-button theme
    /// state, and lets the theme draw the face.
    /// </summary>
    private void PaintThemedButton(HandleRef hdc, Rectangle bounds)
    {
      // have to paint background when there is an alpha channel so it doesn't
      // look of screen
      HandleRef hwnd = new HandleRef (this, this.Handle);
      // Paints the parent behind the button first, since theme parts may leave their corners
      // transparent.
      NativeMethods.DrawThemeParentBackground(hwnd, hdc, ref bounds);

      // check button state
      if (!this.Enabled)
        this.themedButtonState = ThemedButtonState.Disabled;
      else if (this.IsDefault && this.themedButtonState != ThemedButtonState.Pressed &&
        this.themedButtonState != ThemedButtonState.Hot)
        this.themedButtonState = ThemedButtonState.Default;
      else if (this.themedButtonState == ThemedButtonState.Disabled && this.Enabled)
        this.themedButtonState = ThemedButtonState.Normal;
      else if (this.themedButtonState == ThemedButtonState.Default && !this.IsDefault && !this.Focused)
        this.themedButtonState = ThemedButtonState.Normal;

      // draw the button differently based upon its state
      Rectangle contextRectangle = bounds;
      int iPartID = 0, iStateID = 0;

      // get state value
      switch (this.themedButtonState)
      {
        case ThemedButtonState.Normal:
          iStateID = NativeMethods.PBS_NORMAL;
          break;
        case ThemedButtonState.Hot:
          iStateID = NativeMethods.PBS_HOT;
          break;
        case ThemedButtonState.Pressed:
          iStateID = NativeMethods.PBS_PRESSED;
          break;
        case ThemedButtonState.Disabled:
          iStateID = NativeMethods.PBS_DISABLED;
          break;
        case ThemedButtonState.Default:
          iStateID = NativeMethods.PBS_DEFAULTED;
          break;
      }

      // partID is always 1 for pushbutton
      iPartID = NativeMethods.BP_PUSHBUTTON;

      HandleRef htheme = new HandleRef(this, this.hTheme);
      // The clip rectangle is a copy of bounds, so the theme draws across the whole client area.
      NativeMethods.DrawThemeBackground(htheme, hdc, iPartID, iStateID, ref bounds, ref contextRectangle);
    }
    #endregion

    #region "Text"

    private enum VerticalAlign
    {
      Top = 0,
      Middle = 1,
      Bottom = 2
    }

    private void PaintText(HandleRef hdcHandleRef, Rectangle textRectangle)
    {
      // Horizontal flags come from TextAlign; vertical placement is computed further down by
      // measuring the text.
      uint textFlags = 0;

      switch (this.TextAlign)
      {
        case ContentAlignment.TopLeft:
        case ContentAlignment.MiddleLeft:
        case ContentAlignment.BottomLeft:
          textFlags = (uint)NativeMethods.DrawTextFormat.DT_LEFT;
          break;
        case ContentAlignment.TopCenter:
        case ContentAlignment.MiddleCenter:
        case ContentAlignment.BottomCenter:
          textFlags = (uint)NativeMethods.DrawTextFormat.DT_CENTER;
          break;
        case ContentAlignment.TopRight:
        case ContentAlignment.MiddleRight:
        case ContentAlignment.BottomRight:
          textFlags = (uint)NativeMethods.DrawTextFormat.DT_RIGHT;
          break;
      }

      // word break and no clipping
      textFlags |= DrawTextFlags.WORDBREAK | DrawTextFlags.NOCLIP;

      if (this.ShowKeyboardCues == false)
      {
        // Hides mnemonic underlines when keyboard cues are off; an ampersand still marks the
        // mnemonic and is not drawn.
        textFlags |= (uint)NativeMethods.DrawTextFormat.DT_HIDEPREFIX;
      }

      // select font
      IntPtr hFont = this.Font.ToHfont();

      // A fresh HFONT is made on each call; it is selected here, and the previous font is kept so
      // both steps can be undone at the end.
      HandleRef fontHandleRef = new HandleRef (this.Font, hFont);     
      IntPtr hOldFont = NativeMethods.SelectObject(hdcHandleRef, fontHandleRef);

      RECT bounds = new RECT(textRectangle.Left, textRectangle.Top, textRectangle.Right, textRectangle.Bottom);
      RECT tempBounds = bounds;
      // DT_CALCRECT measures into a copy without drawing, giving the height of the wrapped text
      // for the given width.
      NativeMethods.DrawText(hdcHandleRef, this.Text, this.Text.Length, ref tempBounds, textFlags | (uint)NativeMethods.DrawTextFormat.DT_CALCRECT);
      int height = (bounds.bottom - bounds.top);
      int textHeight = (tempBounds.bottom - tempBounds.top);

      VerticalAlign verticalAlign = VerticalAlign.Top;

      switch (this.TextAlign)
      {
        case ContentAlignment.TopLeft:
        case ContentAlignment.TopCenter:
        case ContentAlignment.TopRight:
          verticalAlign = VerticalAlign.Top;
          break;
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
      }

      if (verticalAlign == VerticalAlign.Middle)
      {
        // Middle alignment moves the top down by half the spare height: a 17-pixel rectangle with
        // 13-pixel text moves down 2. Bottom alignment puts the top one text height above the
        // bottom.
        bounds.top = bounds.top + ((height - textHeight) / 2);
      }
      else if (verticalAlign == VerticalAlign.Bottom)
      {
        bounds.top = (bounds.bottom - textHeight);
      }

      // text is offset +1 x +1 when button pressed
      if (hTheme == IntPtr.Zero)
      {
        // Only the hand-drawn path shifts pressed text, matching PaintImage.
        if (themedButtonState == ThemedButtonState.Pressed)
        {
          bounds.top += 1;
          bounds.left += 1;
          bounds.right += 1;
          bounds.bottom += 1;
        }
      }

      // set transparency
      NativeMethods.SetBkMode(hdcHandleRef, 1 /* TRANSPARENT */);

      // set text color
      COLORREF textColor = new COLORREF();
      // Only the RGB parts are copied; disabled text uses GrayText regardless of ForeColor.
      if (this.Enabled)
      {
        textColor.r = this.ForeColor.R;
        textColor.g = this.ForeColor.G;
        textColor.b = this.ForeColor.B;
      }
      else
      {
        textColor.r = SystemColors.GrayText.R;
        textColor.g = SystemColors.GrayText.G;
        textColor.b = SystemColors.GrayText.B;
      }
      NativeMethods.SetTextColor(hdcHandleRef, textColor);

      // draw text
      NativeMethods.DrawText(hdcHandleRef, this.Text, this.Text.Length, ref bounds, textFlags);

      // select back the old font
      HandleRef oldFontHandleRef = new HandleRef(this.Font, hOldFont);     
      // The old font goes back into the DC before the created one is deleted, because GDI should
      // not delete a font that is still selected.
      NativeMethods.SelectObject(hdcHandleRef, oldFontHandleRef);

      // done using font, so delete it
      NativeMethods.DeleteObject(fontHandleRef);
    }
    #endregion

    #region "Mouse & Keyboard Events"

    /// <summary>
    /// Default is the resting look of a default or focused button and maps to the theme's defaulted
    /// state.
    /// </summary>
    enum ThemedButtonState
    {
      Normal = 0,
      Hot = 1,
      Pressed = 2,
      Disabled = 3,
      Default = 4
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter (e);
      
      isMouseOver = true;

      // A Space press in progress keeps the pressed look instead of switching to Hot.
      if (!this.isKeyDown)
      {
        this.themedButtonState = ThemedButtonState.Hot;
        this.Invalidate();
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove (e);

      // While the mouse button is held after a press, moving out of the DisplayRectangle shows Hot
      // and moving back in shows Pressed again.
      if (this.isMouseDown)
      {
        if (this.DisplayRectangle.Contains(e.X, e.Y))
        {
          this.themedButtonState = ThemedButtonState.Pressed;
        }
        else
        {
          this.themedButtonState = ThemedButtonState.Hot;
        }

        this.Invalidate();
      }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave (e);
      
      isMouseOver = false;

      // Leaving keeps Default only for a focused button with no Space press; otherwise the state
      // becomes Normal, which paint may still turn into Default when IsDefault is true.
      if (this.Focused && !this.isKeyDown)
      {
        this.themedButtonState = ThemedButtonState.Default;
      }
      else
      {
        this.themedButtonState = ThemedButtonState.Normal;
      }
      
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown (e);

      // A press counts only after OnMouseEnter has marked the pointer as over the button.
      if(this.isMouseOver)
      {
        isMouseDown = true;
        
        this.themedButtonState = ThemedButtonState.Pressed;

        Invalidate ();
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      isMouseDown = false;
      
      // The state is updated and invalidated before base handling runs. An unfocused button gets
      // Default here, which paint turns back into Normal unless IsDefault is true.
      if (this.Focused)
      {
        this.themedButtonState = ThemedButtonState.Hot;
      }
      else
      {
        this.themedButtonState = ThemedButtonState.Default;
      }

      Invalidate();
      
      base.OnMouseUp (e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Only Space presses the button, and only when no mouse press is active; base handling runs
      // for every key.
      if (e.KeyCode == Keys.Space)
      {
        if (!this.isMouseDown)
        {
          isKeyDown = true;
          this.themedButtonState = ThemedButtonState.Pressed;
          Invalidate();
        }
      }

      base.OnKeyDown(e);
    }

    /// <summary>
    /// While the mouse is held, nothing in this handler runs, including base.OnKeyUp, for any key.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      // mouse is master in a conflcit
      if (!this.isMouseDown)
      {
        if (e.KeyCode == Keys.Space)
        {
          isKeyDown = false;
          
          // Releasing Space shows Hot if the pointer is over the button, otherwise Default.
          if (isMouseOver)
          {
            this.themedButtonState = ThemedButtonState.Hot;
          }
          else
          {
            this.themedButtonState = ThemedButtonState.Default;
          }
          Invalidate();
        }

        base.OnKeyUp(e);
      }
    }
    #endregion

    #region "Theme Events"
    
    protected override void WndProc(ref Message m)
    {
      base.WndProc (ref m);

      // handle WM_THEMECHANGED
      if (m.Msg == NativeMethods.WM_THEMECHANGED)
      {
        WmThemeChanged();
      }
    }

    private void WmThemeChanged()
    {
      // Closing and zeroing the handle makes the next OnPaint open theme data for the new theme,
      // or fall back to the hand-drawn look.
      if (hTheme != IntPtr.Zero)
      {
        HandleRef theme = new HandleRef (this, this.hTheme);
	      NativeMethods.CloseThemeData(theme);
	      hTheme = IntPtr.Zero;
      }

      this.Invalidate();
    }
    #endregion

    #region "Properties"

    // hide the FlatStyle property, since that is what we're replacing
    [Browsable(false),DefaultValue(FlatStyle.Standard)]
    new public FlatStyle FlatStyle { get { return base.FlatStyle; } }
    
    /// <summary>
    /// Changing this repaints at once; the arrow is drawn over the right side of the button, and
    /// the text and image areas are not narrowed to make room for it.
    /// </summary>
    [DefaultValue(false)]
    [Category("Appearance"), Description("Indicates whether a drop-down arrow is displayed.")]
    public bool IsDropDown
    {
      get { return isDropDown; }
      set 
      {
        isDropDown = value;
        this.Invalidate();
      } 
    }
    #endregion

  }
}
