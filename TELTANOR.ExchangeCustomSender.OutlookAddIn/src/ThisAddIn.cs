using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	public partial class ThisAddIn
	{
		#region Fields

		private Inspectors inspectors;

		private RibbonExtender ribbonExtender;

		#endregion

		#region Event handlers

		private void ThisAddIn_Startup(object sender, EventArgs e)
		{
			// Outlook has no managed entry assembly, so the About dialog is told which assembly
			// names the product.
			TELTANOR.Components.AppInformation.EntryAssembly = typeof(ThisAddIn).Assembly;

			// Every item window that opens gets a wrapper, which sets the sender address and the
			// signature of a new item and lives until the window closes.
			inspectors = Application.Inspectors;
			inspectors.NewInspector += inspectors_NewInspector;
		}

		private void ThisAddIn_Shutdown(object sender, EventArgs e)
		{
			inspectors.NewInspector -= inspectors_NewInspector;
			inspectors.SafelyReleaseComObject();
			inspectors = null;
		}

		private void inspectors_NewInspector(Inspector inspector)
		{
			Logging.LogInfoMessage("NewInspector called");
			new InspectorWrapper(inspector, false);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Hands Outlook the ribbon extender, which supplies the ribbon XML and its callbacks.
		/// </summary>
		protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			ribbonExtender = new RibbonExtender();
			return ribbonExtender;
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
