// Stand-in for the Visual Studio Tools for Office runtime's Outlook add-in base
// (Microsoft.Office.Tools.Outlook.OutlookAddInBase), the base of an Outlook add-in's ThisAddIn.
using System;

namespace Microsoft.Office.Tools.Outlook
{
	public abstract class OutlookAddInBase : AddInBase
	{
		/// <param name="hostServices">Hands out Outlook's Application for typeof(Microsoft.Office.Interop.Outlook.Application).</param>
		protected OutlookAddInBase(IServiceProvider hostServices) : base(hostServices)
		{
		}
	}
}
