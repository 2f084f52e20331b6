using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Interop
{
    /// <summary>
    /// Caption, message and parent window of the credentials prompt.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CREDUI_INFO
    {
        public int cbSize;
        public IntPtr hwndParent;
        public string pszMessageText;
        public string pszCaptionText;
        public IntPtr hbmBanner;
    }
}
