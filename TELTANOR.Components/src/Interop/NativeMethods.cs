/*
 * Declares a P/Invoke binding to InternetGetConnectedState in wininet.dll and the flag bits it
 * writes back about the connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Interop
{
    /// <summary>
    /// Bits combine, so test a state with a bitwise AND rather than equality.
    /// </summary>
    [Flags]
    internal enum INTERNET_CONNECTION_STATE : int
    {
        INTERNET_CONNECTION_MODEM = 0x01,
        INTERNET_CONNECTION_LAN = 0x02,
        INTERNET_CONNECTION_PROXY = 0x04,
        INTERNET_RAS_INSTALLED = 0x10,
        INTERNET_CONNECTION_OFFLINE = 0x20,
        INTERNET_CONNECTION_CONFIGURED = 0x40,
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal static class NativeMethods
    {
        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(ref INTERNET_CONNECTION_STATE lpdwFlags, int dwReserved);
    }
}
