/*
 * Declares dbghelp's minidump writer and the dump flags that ProcessTelemetryCollector passes to
 * it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// Win32 functions used by this library.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// MiniDumpWithDataSegs | MiniDumpWithHandleData | MiniDumpWithThreadInfo.
        /// </summary>
        public const int MiniDumpType = 0x1 | 0x4 | 0x1000;

        /// <summary>
        /// SetLastError lets the caller read the failure code with Marshal.GetLastWin32Error after
        /// a false return. Passing IntPtr.Zero for the last three arguments writes no exception
        /// record, user streams or callback.
        /// </summary>
        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeFileHandle hFile, int dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
    }
}
