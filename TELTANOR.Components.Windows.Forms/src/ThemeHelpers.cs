using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    /// Provides a class allowing applications to determine if Vista GUI elements are available.
    /// </summary>
    public static class ThemeHelpers
    {
        /// <summary>
        /// Indicates whether current OS is more or equals to Windows XP or not
        /// </summary>
        public static bool IsCompatibleOS()
        {
            // 5.1.2600 is the Windows XP version number. Other systems report their own kernel
            // version here, so the platform is checked first.
            Version version = new Version("5.1.2600");
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= version;
        }

        /// <summary>
        /// Indicates whether Vista style is available for the application.
        /// </summary>
        public static bool IsApplicationThemed()
        {
            // Vista-style elements need theming turned on at the system level and the application
            // using ComCtl32 version 6 or later.
            return ThemeHelpers.IsSystemThemed() && ThemeHelpers.IsAppUsingComCtrl6();
        }

        /// <summary>
        /// References ComCtl32.dll to indicate whether or not the GUI is present.
        /// </summary>
        private static bool IsAppUsingComCtrl6()
        {
            DLLVERSIONINFO dllVersionInfo = new DLLVERSIONINFO();
            // DllGetVersion needs cbSize set to the structure's size before the call.
            dllVersionInfo.cbSize = Marshal.SizeOf(dllVersionInfo);
            NativeMethods.DllGetVersion(ref dllVersionInfo);

            if (dllVersionInfo.dwMajorVersion >= 6)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indicates whether the current OS is themed or not
        /// </summary>
        public static bool IsSystemThemed()
        {
            // IsThemeActive covers the system-wide theme. IsAppThemed covers whether this
            // application has theming applied.
            return NativeMethods.IsThemeActive() && NativeMethods.IsAppThemed();
        }
    }
}
