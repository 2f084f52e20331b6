/*
 * Writes information and error messages to the Windows event log under one fixed source name.
 */
using System.Diagnostics;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    internal static class Logging {

        #region Private Constant Field(s)
        
        /// <summary>
        /// WriteEntry registers this source on first use if it is missing, which needs enough
        /// rights on the machine.
        /// </summary>
        private const string EventLogSource = "TELTANOR Outlook Click to Dial";

        #endregion

        #region Public Method(s)

        public static void LogInfoMessage(string infoMessage) {
            EventLog.WriteEntry(EventLogSource, infoMessage, EventLogEntryType.Information);
        }

        public static void LogErrorMessage(string errorMessage) {
            EventLog.WriteEntry(EventLogSource, errorMessage, EventLogEntryType.Error);
        }

        #endregion
        
    }

}
