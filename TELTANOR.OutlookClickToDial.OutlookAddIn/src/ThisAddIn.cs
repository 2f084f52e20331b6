using System;
using Microsoft.Office.Core;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn
{
    public partial class ThisAddIn
    {
        #region Private Fields

        private RibbonExtender ribbonExtender;

        #endregion

        #region Event Handlers

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Outlook has no managed entry assembly, so the activation code and the activation
            // wizard are told which assembly names the product.
            TELTANOR.Components.Activation.BusinessLogic.AppInformation.Assembly = typeof(ThisAddIn).Assembly;
            TELTANOR.Components.AppInformation.EntryAssembly = typeof(ThisAddIn).Assembly;
            ActivationHelper.InitializeBackgroundValidation();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ActivationHelper.Dispose();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Hands Outlook the ribbon extender, which supplies the ribbon XML and its callbacks.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            this.ribbonExtender = new RibbonExtender();
            return this.ribbonExtender;
        }

        #endregion

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        
        #endregion
    }
}
