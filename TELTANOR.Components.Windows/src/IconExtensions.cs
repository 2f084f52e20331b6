using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TELTANOR.Components.Windows.Interop;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// Icon class extension methods.
    /// </summary>
    public static class IconExtensions
    {
        /// <summary>
        /// Converts an icon into an alpha blended bitmap.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <returns>Returns a PNG with an alpha blended channel representing the icon.</returns>
        /// <remarks>https://stackoverflow.com/questions/1061678/c-sharp-convert-system-drawing-icon-to-system-drawing-bitmap-with-alpha-transpa</remarks>
        public static Bitmap ToAlphaBitmap(this Icon icon)
        {
            // This will be our return value. If all checks fail, we need to at least return a bitmap.
            Bitmap bmp;
            // The colour and mask bitmaps returned here are released just below, once the colour
            // bitmap has been copied into tmp.
            NativeMethods.GetIconInfo(icon.Handle, out ICONINFO iconInfo);

            // Make a bitmap from the HBitmap.
            // Note that iconInfo.hbmColor is a Device Dependent Bitmap. We
            // must make a Device Independent Bitmap from it.
            Bitmap tmp = Image.FromHbitmap(iconInfo.hbmColor);

            // Now clean up.
            NativeMethods.DeleteObject(iconInfo.hbmColor);
            NativeMethods.DeleteObject(iconInfo.hbmMask);

            // If this doesn't have an alpha channel, skip it since PixelFormat.Format32bppArgb
            // might add one.
            int bppModifier = Image.GetPixelFormatSize(tmp.PixelFormat) / 32;
            // Sizes under 32 bits per pixel divide to 0, so 24 bpp and 16 bpp colour bitmaps take
            // the standard path.
            if (bppModifier < 1)
            {
                // This will return a 24bppRgb practically never a 16bppRgb.
                return icon.ToBitmap();
            }

            // Request a new 32bit ARGB image from tmp now that we know it has an alpha channel.
            Rectangle bounds = new Rectangle(0, 0, tmp.Width, tmp.Height);
            BitmapData bits = tmp.LockBits(bounds, ImageLockMode.ReadOnly, tmp.PixelFormat);
            // bmp shares tmp's pixel memory through Scan0 rather than owning a copy, so it is
            // valid only while the lock holds; the returned result must be a new Bitmap copied
            // from it before UnlockBits runs.
            bmp = new Bitmap(bits.Width, bits.Height, bits.Stride, PixelFormat.Format32bppArgb, bits.Scan0);

            // Are any pixels selected with an alpha channel? If so, leave alone, else overlay icon.
            bool hasAlpha = false;
            for (int y = 0; y <= bits.Height - 1; y++)
            {
                for (int x = 0; x <= bits.Width - 1; x++)
                {
                    // Each pixel is read as one 32-bit ARGB value at Stride * y + 4 * x; with a 32
                    // bpp buffer, row 2, column 3 of a 16-pixel-wide image with stride 64 sits at
                    // byte 140.
                    int c = Marshal.ReadInt32(bits.Scan0, (bits.Stride * y) + (4 * x));
                    Color color = Color.FromArgb(c);
                    // Only partial alpha counts: an icon whose pixels are all fully opaque or
                    // fully transparent falls back to the standard conversion.
                    if (color.A > 0 & color.A < 255)
                    {
                        hasAlpha = true;
                        break;
                    }
                }

                // Leaves the outer loop as well once a partially transparent pixel is found.
                if (hasAlpha)
                    break;
            }

            // The pixel memory behind bmp is released by UnlockBits, so the copy is made first.
            Bitmap result = hasAlpha ? new Bitmap(bmp) : null;
            tmp.UnlockBits(bits);
            if (hasAlpha) 
                return result;

            // Overlay icon onto a suitable bitmap that support alpha blending.
            return new Bitmap(icon.ToBitmap());
        }
    }
}
