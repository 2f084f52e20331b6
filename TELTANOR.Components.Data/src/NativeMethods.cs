/*
 * Declares the ODBC calls and constants needed to browse for servers. ODBC expects them in this
 * order: allocate an environment handle, set its ODBC version to 3, allocate a connection handle
 * from it for SQLBrowseConnect, and free each handle with SQLFreeHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TELTANOR.Components.Data {
    /// <summary>
    /// ODBC entry points used by <see cref="SqlServerLocator"/> to browse for servers.
    /// </summary>
    internal static class NativeMethods {

        internal const short SQL_HANDLE_ENV = 1;
        internal const short SQL_HANDLE_DBC = 2;
        internal const int SQL_ATTR_ODBC_VERSION = 200;
        internal static readonly IntPtr SQL_OV_ODBC3 = new IntPtr(3);
        internal const short SQL_SUCCESS = 0;
        /// <summary>
        /// SQLBrowseConnect returns SQL_NEED_DATA when its output string lists further attribute
        /// values to choose from, and SQL_SUCCESS once the connection is complete.
        /// </summary>
        internal const short SQL_NEED_DATA = 99;

        [DllImport("odbc32.dll")]
        internal static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport("odbc32.dll")]
        internal static extern short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr value, int stringLength);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        internal static extern short SQLBrowseConnect(IntPtr connectionHandle, StringBuilder inConnection, short stringLength,
            StringBuilder outConnection, short bufferLength, out short stringLength2Ptr);

        [DllImport("odbc32.dll")]
        internal static extern short SQLFreeHandle(short handleType, IntPtr handle);
    }
}
