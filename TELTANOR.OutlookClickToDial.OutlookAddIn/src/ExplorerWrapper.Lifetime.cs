/*
 * Ties the wrapper's lifetime to an Outlook explorer window. The constructor stores the explorer
 * and subscribes to Close before calling Initialize. Dispose releases the child contact wrapper
 * first, then unhooks Close and releases the explorer.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class ExplorerWrapper {

        #region Constructor(s)

        /// <summary>
        /// Reads the explorer's selection and watches the window (closing it disposes the wrapper).
        /// </summary>
        public ExplorerWrapper(Explorer explorer) {
            this.explorer = explorer;
            ((ExplorerEvents_10_Event)this.explorer).Close += explorer_Close;
            Initialize();
        }

        #endregion

        #region Public Method(s)

        public void Dispose() {
            // Each field is checked and cleared on its own, so a repeated call releases nothing
            // twice.
            if (contactItemWrapper != null) {
                contactItemWrapper.Dispose();
                contactItemWrapper = null;
            }
            if (explorer != null) {
                ((ExplorerEvents_10_Event)explorer).Close -= explorer_Close;
                explorer.SafelyReleaseComObject();
                explorer = null;
            }
        }

        #endregion
    }

}
