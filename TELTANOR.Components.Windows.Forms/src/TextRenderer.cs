/*
 * Static wrappers around GDI calls on a raw device context handle. DrawText converts a Rectangle
 * into a RECT and passes the text length, so a null string throws before the native call.
 * SelectFont selects a new HFONT made from the Font and leaves it selected. ReleaseFont then
 * selects a fresh handle built from the old Font and deletes whichever handle SelectObject
 * returns, so the two are meant to be called as a pair, in that order.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
  public sealed class TextRenderer
  {
    private TextRenderer() { }

    public static void DrawText(IntPtr hdc, string text, Rectangle boundsRectangle, TextRenderFormat formatFlags)
    {
      RECT rect = new RECT(boundsRectangle.Left, boundsRectangle.Top, boundsRectangle.Right, boundsRectangle.Bottom);
      HandleRef hdcHandleRef = new HandleRef(hdc, hdc);

      NativeMethods.DrawText(hdcHandleRef, text, text.Length, ref rect, (uint)formatFlags);
    }
  
    public static void MakeBackgroundTransparent(IntPtr hdc)
    {
      HandleRef hdcHandleRef = new HandleRef(hdc, hdc);

      // Mode 1 is the transparent background mode, so later text leaves the existing background
      // unpainted.
      NativeMethods.SetBkMode(hdcHandleRef, 1 /* TRANSPARENT */);
    }

    public static void SelectFont(IntPtr hdc, Font font)
    {
      HandleRef hdcHandleRef = new HandleRef(hdc, hdc);
      IntPtr hFont = font.ToHfont();
      HandleRef fontHandleRef = new HandleRef(hFont, hFont);
      NativeMethods.SelectObject(hdcHandleRef, fontHandleRef);
    }    

    public static void ReleaseFont(IntPtr hdc, Font font, Font oldFont)
    {
      // select old font back
      HandleRef hdcHandleRef = new HandleRef(hdc, hdc);

      IntPtr hOldFont = oldFont.ToHfont();
      HandleRef oldFontHandleRef = new HandleRef(oldFont, hOldFont);
      IntPtr hFont = NativeMethods.SelectObject(hdcHandleRef, oldFontHandleRef);

      // now release font we created
      HandleRef fontHandleRef = new HandleRef(font, hFont);
      NativeMethods.DeleteObject(fontHandleRef);
    }

  }
}
