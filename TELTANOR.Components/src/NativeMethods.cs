/*
 * Binds the Windows wininet function InternetGetConnectedState and defines a flags enum describing
 * which kind of connection it reports.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components
{
    /// <summary>
    /// flags that can be used to determine the type of connection available
    /// </summary>
    [Flags]
    enum INTERNET_CONNECTION_STATE
    {
        /// <summary>
        /// Each value is a separate bit, so several can be set together; test one with a bitwise
        /// AND.
        /// </summary>
        INTERNET_CONNECTION_MODEM = 0x1,
        INTERNET_CONNECTION_LAN = 0x2,
        INTERNET_CONNECTION_PROXY = 0x4,
        INTERNET_RAS_INSTALLED = 0x10,
        INTERNET_CONNECTION_OFFLINE = 0x20,
        INTERNET_CONNECTION_CONFIGURED = 0x40,
    };
    
    static internal class NativeMethods
    {
        /// <summary>
        /// The flags argument is passed by ref so the native call can write its connection bits
        /// back into the caller's variable.
        /// </summary>
        [DllImport( "wininet.dll", EntryPoint = "InternetGetConnectedState" )]
        public static extern bool InternetGetConnectedState( ref INTERNET_CONNECTION_STATE lpdwFlags,
                                                       int dwReserved );
    }
}
