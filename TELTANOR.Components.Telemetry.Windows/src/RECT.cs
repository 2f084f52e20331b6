using System.Runtime.InteropServices;

namespace TELTANOR.Components.Telemetry.Windows
{
    /// <summary>
    /// A window rectangle in screen coordinates, as filled in by GetWindowRect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
