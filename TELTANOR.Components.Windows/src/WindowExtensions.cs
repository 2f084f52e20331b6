using System.Windows.Interop;
using TELTANOR.Components.Windows.Interop;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// Window class extension methods.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Removes the maximize button from the window's title bar. Call once the window has a handle.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void RemoveMaximizeButton(this System.Windows.Window window)
        {
            RemoveStyle(window, NativeMethods.WS_MAXIMIZEBOX);
        }

        /// <summary>
        /// Removes the minimize button from the window's title bar. Call once the window has a handle.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void RemoveMinimizeButton(this System.Windows.Window window)
        {
            RemoveStyle(window, NativeMethods.WS_MINIMIZEBOX);
        }

        private static void RemoveStyle(System.Windows.Window window, int style)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_STYLE, NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_STYLE) & ~style);
        }
    }
}
