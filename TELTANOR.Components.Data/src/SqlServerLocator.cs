/*
 * Lists SQL Server instances offered by the ODBC SQL Server driver. It opens environment and
 * connection handles, asks SQLBrowseConnect what the driver still needs, and cuts the server names
 * out of the reply. Handles are freed in finally, connection before environment. Null comes back
 * when a handle step fails, a SecurityException arises or the browse does not ask for more data.
 */
using System;
using System.Text;
using System.Security;

namespace TELTANOR.Components.Data {
    public sealed class SqlServerLocator {

        private SqlServerLocator() {
        }

        public static String[] GetServers() {

            string serverList = null;
            IntPtr henv = IntPtr.Zero;
            IntPtr hconn = IntPtr.Zero;
            StringBuilder inConnectionString = new StringBuilder("DRIVER=SQL SERVER");
            StringBuilder outString = new StringBuilder(1024);
            short inLength = (short)inConnectionString.Length;
            short lenNeeded = 0;

            try {
                // The environment handle is allocated with no parent, and ODBC 3 behaviour must be
                // set on it before a connection handle can be allocated.
                if (NativeMethods.SQLAllocHandle(NativeMethods.SQL_HANDLE_ENV, henv, out henv) !=
                    NativeMethods.SQL_SUCCESS) {
                    return null;
                }

                if (NativeMethods.SQLSetEnvAttr(henv, NativeMethods.SQL_ATTR_ODBC_VERSION,
                    NativeMethods.SQL_OV_ODBC3, 0) != NativeMethods.SQL_SUCCESS) {
                    return null;
                }

                if (NativeMethods.SQLAllocHandle(NativeMethods.SQL_HANDLE_DBC, henv, out hconn) !=
                    NativeMethods.SQL_SUCCESS) {
                    return null;
                }

                if (NativeMethods.SQLBrowseConnect(hconn, inConnectionString, inLength,
                    outString, 1024, out lenNeeded) == NativeMethods.SQL_NEED_DATA) {

                    // A reply longer than the 1024-character buffer is fetched again into a buffer
                    // grown to the reported length.
                    if (1024 < lenNeeded) {
                        outString.Capacity = (int)lenNeeded;
                        NativeMethods.SQLBrowseConnect(hconn, inConnectionString, inLength,
                            outString, lenNeeded, out lenNeeded);
                    }

                    serverList = outString.ToString();

                    // Parse out data
                    int i = serverList.IndexOf("{") + 1;
                    // For a reply such as SERVER:Server={A,B};UID:Login ID=?; i points just past
                    // the brace and j is 3, which gives A,B. If either brace is missing, the reply
                    // is kept whole.
                    int j = serverList.IndexOf("}") - i;

                    if (i > 0 && j > 0) {
                        serverList = serverList.Substring(i, j);
                    }
                }
            }
            catch (System.Security.SecurityException) {
                return null;
            }
            finally {
                if (hconn != IntPtr.Zero) {
                    NativeMethods.SQLFreeHandle(NativeMethods.SQL_HANDLE_DBC, hconn);
                }

                if (henv != IntPtr.Zero) {
                    NativeMethods.SQLFreeHandle(NativeMethods.SQL_HANDLE_ENV, henv);
                }
            }

            string[] result = null;
            if (serverList != null) {
                // Splitting on commas gives one entry per server, so A,B gives two entries.
                result = serverList.Split(',');
            }

            return result;
        }
    }
}
