using System;

namespace TELTANOR.Components.Windows.Interop
{
    /// <summary>
    /// Icon information filled in by <see cref="NativeMethods.GetIconInfo"/>.
    /// </summary>
    internal struct ICONINFO
    {
        public bool fIcon;
        public int xHotspot;
        public int yHotspot;
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }
}
