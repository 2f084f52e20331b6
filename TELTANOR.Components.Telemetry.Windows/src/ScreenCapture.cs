/*
 * Captures images of the current process's visible, titled windows for error reports. Window
 * handles are gathered per thread of the process and checked for visibility and validity. Each
 * window is then copied through GDI into a GDI+ bitmap. Captures that come back null, or whose
 * pixel bytes all share one value, are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TELTANOR.Components.Telemetry.Windows
{
    public static class ScreenCapture
    {
        /// <summary>
        /// Being an iterator, nothing runs until enumeration starts, and each window is captured
        /// only when it is reached.
        /// </summary>
        public static IEnumerable<Bitmap> CaptureVisibleAppWindows() {
            var handles = GetAppWindowHandles();
            foreach (var handle in handles) {
                if (NativeMethods.IsWindowVisible(handle) && NativeMethods.IsWindow(handle)) {
                    var screenshot = CaptureWindow(handle);
                    if (screenshot != null) {
                        if (!IsAllOneColor(screenshot)) {
                            yield return screenshot;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// EnumThreadWindows runs the callback synchronously for each top-level window of a thread,
        /// so the list is complete when returned; hidden windows are included and filtered by the
        /// caller.
        /// </summary>
        private static IEnumerable<IntPtr> GetAppWindowHandles() {
            var process = Process.GetCurrentProcess();
            List<IntPtr> windowHandles = new List<IntPtr>();

            foreach (ProcessThread thread in process.Threads) {
                NativeMethods.EnumThreadWindows(thread.Id, (wnd, param) => {
                    windowHandles.Add(wnd);
                    return true;
                }, IntPtr.Zero);
            }
            return windowHandles;
        }

        /// <summary>
        /// Returns null for windows without a title or whose title contains "Error Report";
        /// otherwise the caller owns the returned bitmap.
        /// </summary>
        public static Bitmap CaptureWindow(IntPtr handle) {
            // Get the window's title as a second way to eliminate windows (we only want ones with a title)
            int length = NativeMethods.GetWindowTextLength(handle);
            if (length > 0) {
                StringBuilder text = new StringBuilder(length + 1);
                length = NativeMethods.GetWindowText(handle, text, 100);
                var windowTitle = text.ToString();
                if (length > 0) {
                    if (!windowTitle.Contains("Error Report")) {
                        // Get the dimensions of the entire window
                        IntPtr windowDC = NativeMethods.GetWindowDC(handle);
                        RECT rc = default(RECT);
                        NativeMethods.GetWindowRect(handle, ref rc);

                        // The size covers the whole window rectangle, e.g. left 100 and right 900
                        // give a width of 800.
                        int sizeX = rc.right - rc.left;
                        int sizeY = rc.bottom - rc.top;

                        // Create a new bitmap of that size and get its DC
                        IntPtr memDC = NativeMethods.CreateCompatibleDC(windowDC);
                        IntPtr hBitmap = NativeMethods.CreateCompatibleBitmap(windowDC, sizeX, sizeY);
                        // The bitmap must be selected into the memory DC for the blit to draw into
                        // it; the previous object is kept so it can be restored before the DC is
                        // deleted.
                        IntPtr oldBitmap = NativeMethods.SelectObject(memDC, hBitmap);

                        // Blit to it the entire window, including the title bar and borders
                        NativeMethods.BitBlt(memDC, 0, 0, sizeX, sizeY, windowDC, 0, 0, 0x00CC0020);

                        // Tidy up everything
                        NativeMethods.SelectObject(memDC, oldBitmap);
                        NativeMethods.DeleteDC(memDC);
                        NativeMethods.ReleaseDC(handle, windowDC);

                        Bitmap result = Bitmap.FromHbitmap(hBitmap);
                        NativeMethods.DeleteObject(hBitmap);

                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when every pixel byte equals the first byte of the image; padding bytes at
        /// the end of each row are ignored.
        /// </summary>
        private static bool IsAllOneColor(Bitmap bmp) {
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            var bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);

            var stride = Math.Abs(bmpData.Stride);

            byte[] pixels = new byte[bmpData.Height * stride];

            for (int y = 0; y < bmpData.Height; ++y) {
                // Stride is negative for bottom-up bitmaps, so each row is read from Scan0 plus y
                // times the signed stride but stored at y times its absolute value.
                Marshal.Copy(IntPtr.Add(bmpData.Scan0, (y * bmpData.Stride)), pixels, (y * stride), stride);
            }

            bmp.UnlockBits(bmpData);

            // Only the bytes of each row's pixels are compared, not the row's padding.
            var rowBytes = bmp.Width * Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            // E.g. width 3 at 24 bits per pixel gives rowBytes 9 with a stride of 12, so indices 9
            // to 11 of each row are skipped.
            var result = pixels.Where((v, i) => i % stride < rowBytes && v != pixels[0]).Any();
            return !result;
        }
    }
}
