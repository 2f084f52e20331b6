/*
 * Ties the wrapper's lifetime to an Outlook contact. The constructor subscribes to the contact's
 * PropertyChange and Close events, and Dispose removes both handlers before it releases the COM
 * object.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class ContactItemWrapper {

        #region Constructor(s)

        /// <summary>
        /// Watches the contact's properties (for PhoneNumberChanged) and its window (closing it
        /// disposes the wrapper).
        /// </summary>
        public ContactItemWrapper(ContactItem contactItem) {
            this.contactItem = contactItem;
            this.contactItem.PropertyChange += contactItem_PropertyChange;
            ((ItemEvents_10_Event)this.contactItem).Close += contactItem_Close;
        }

        #endregion

        #region Public Method(s)

        public void Dispose() {
            // The field is cleared after release, so a second call to Dispose does nothing.
            if (contactItem != null) {
                contactItem.PropertyChange -= contactItem_PropertyChange;
                ((ItemEvents_10_Event)contactItem).Close -= contactItem_Close;
                contactItem.SafelyReleaseComObject();
                contactItem = null;
            }
        }

        #endregion
    }

}
