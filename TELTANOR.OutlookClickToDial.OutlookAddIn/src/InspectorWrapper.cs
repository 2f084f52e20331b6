/*
 * Tracks an Outlook inspector window and exposes it, disposing the wrapper when the window closes.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class InspectorWrapper : IDisposable {

        #region Private Constant Field(s)
        #endregion

        #region Private Read-Only Field(s)
        #endregion

        #region Private Field(s)

        private Inspector inspector;

        #endregion

        #region Constructor(s)
        #endregion

        #region Public Propert(ies)
        
        /// <summary>
        /// Returns the wrapped inspector without adding a COM reference of its own.
        /// </summary>
        public Inspector Inspector {
            get { return inspector; }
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

        /// <summary>
        /// Handler for the inspector's Close event; it disposes this wrapper.
        /// </summary>
        private void inspector_Close() {
            Dispose();
        }

        #endregion

        
    }

}
