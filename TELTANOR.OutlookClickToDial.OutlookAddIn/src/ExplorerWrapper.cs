/*
 * Tracks an Outlook explorer window and, when its selection is exactly one contact, exposes a
 * wrapper for that contact. Closing the explorer disposes the wrapper.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class ExplorerWrapper : IDisposable {

        #region Private Constant Field(s)
        #endregion

        #region Private Read-Only Field(s)
        #endregion

        #region Private Field(s)

        private Explorer explorer;
        private ContactItemWrapper contactItemWrapper;

        #endregion

        #region Constructor(s)
        #endregion

        #region Public Propert(ies)

        /// <summary>
        /// Null unless Initialize found exactly one selected item and that item is a ContactItem.
        /// </summary>
        public ContactItemWrapper ContactItemWrapper {
            get { return contactItemWrapper; }
        }

        #endregion

        #region Public Override(s)
        #endregion

        #region Public Method(s)
        #endregion

        #region Internal Method(s)
        #endregion

        #region Protected Method(s)
        #endregion

        #region Private Method(s)

        private void Initialize() {
            Selection selection = explorer.Selection;
            if (selection != null) {
                // Selection is 1-based, so index 1 is the single selected item; multiple or empty
                // selections produce no wrapper.
                if (selection.Count == 1) {
                    ContactItem contactItem = selection[1] as ContactItem;
                    if (contactItem != null) {
                        contactItemWrapper = new ContactItemWrapper(contactItem);
                    }
                }
                selection.SafelyReleaseComObject();
                // The collection runs only when a selection existed, freeing wrappers for COM
                // objects touched while reading it.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private void explorer_Close() {
            Dispose();
        }

        #endregion


    }

}
