using System.Linq;
using System.Windows;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// Helpers for the application's windows.
    /// </summary>
    public static class WindowManagement
    {
        /// <summary>
        /// Gets the application's active window, or null when none is active.
        /// </summary>
        public static System.Windows.Window ActiveWindow =>
            Application.Current?.Windows.OfType<System.Windows.Window>().FirstOrDefault(w => w.IsActive);
    }
}
