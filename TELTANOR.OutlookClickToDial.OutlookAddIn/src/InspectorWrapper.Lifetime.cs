/*
 * Keeps the wrapper until its inspector window closes: the constructor subscribes to Close, and
 * Dispose unsubscribes and releases the COM inspector.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class InspectorWrapper {

        #region Constructor(s)

        /// <summary>
        /// Watches the inspector window; closing it disposes the wrapper.
        /// </summary>
        public InspectorWrapper(Inspector inspector) {
            this.inspector = inspector;
            ((InspectorEvents_10_Event)this.inspector).Close += inspector_Close;
        }

        #endregion

        #region Public Method(s)

        public void Dispose() {
            // Clearing the field after release makes later calls to Dispose do nothing.
            if (inspector != null) {
                ((InspectorEvents_10_Event)inspector).Close -= inspector_Close;
                inspector.SafelyReleaseComObject();
                inspector = null;
            }
        }

        #endregion
    }

}
