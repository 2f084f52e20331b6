/*
 * Ties the wrapper to a mail item. The constructor subscribes to the item's Close event, and
 * Dispose unsubscribes before it releases the COM item, so no handler stays on a released object.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class MailItemWrapper {

        #region Constructor(s)

        /// <summary>
        /// Watches the mail item's window; closing it disposes the wrapper.
        /// </summary>
        public MailItemWrapper(MailItem mailItem) {
            this.mailItem = mailItem;
            ((ItemEvents_10_Event)this.mailItem).Close += mailItem_Close;
        }

        #endregion

        #region Public Method(s)

        public void Dispose() {
            // A second call finds the field null and returns.
            if (mailItem != null) {
                ((ItemEvents_10_Event)mailItem).Close -= mailItem_Close;
                mailItem.SafelyReleaseComObject();
                mailItem = null;
            }
        }

        #endregion
    }

}
