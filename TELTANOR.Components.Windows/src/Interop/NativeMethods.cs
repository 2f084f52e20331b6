/*
 * Declares the user32, gdi32 and credui imports and the constants used with them. WindowExtensions
 * clears window style bits through GetWindowLong and SetWindowLong. CredentialsPromptDialog runs
 * the prompt and compares its return codes with ERROR_SUCCESS and ERROR_CANCELLED.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TELTANOR.Components.Windows.Interop
{
    /// <summary>
    /// Win32 functions used by this library.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// GWL_STYLE selects the style word that is read, masked with a WS_ bit cleared, then
        /// written back.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_MAXIMIZEBOX = 0x10000;
        public const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// These lengths size the StringBuilder buffers, and each buffer's Capacity is passed as
        /// its maximum character count.
        /// </summary>
        public const int CREDUI_MAX_USERNAME_LENGTH = 513;
        public const int CREDUI_MAX_PASSWORD_LENGTH = 256;
        public const int CREDUI_MAX_DOMAIN_TARGET_LENGTH = 337;
        public const int CREDUI_FLAGS_ALWAYS_SHOW_UI = 0x80;
        public const int CREDUI_FLAGS_DO_NOT_PERSIST = 0x2;
        public const int CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX = 0x40;
        /// <summary>
        /// The flags are OR-ed together: GENERIC_CREDENTIALS is always set, and DO_NOT_PERSIST is
        /// added when saving is not allowed.
        /// </summary>
        public const int CREDUI_FLAGS_GENERIC_CREDENTIALS = 0x40000;
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_CANCELLED = 1223;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        public static extern int CredUIPromptForCredentials(ref CREDUI_INFO pUiInfo, string pszTargetName, IntPtr reserved, int dwAuthError,
            StringBuilder pszUserName, int ulUserNameMaxChars, StringBuilder pszPassword, int ulPasswordMaxChars, ref bool pfSave, int dwFlags);

        /// <summary>
        /// A result other than ERROR_SUCCESS makes ShowDialog keep the whole name as the user name
        /// and set the domain to null.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        public static extern int CredUIParseUserName(string pszUserName, StringBuilder pszUser, int ulUserMaxChars, StringBuilder pszDomain, int ulDomainMaxChars);
    }
}
