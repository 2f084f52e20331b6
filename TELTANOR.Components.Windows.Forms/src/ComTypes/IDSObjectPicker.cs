/*
 * Declares the directory object picker COM interface. Call Initialize before InvokeDialog.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms.ComTypes
{
	/// <summary>
	/// IDSObjectPicker
	/// </summary>
	[GuidAttribute("0c87e64e-3b7a-11d2-b9e0-00c04fd8dbf7"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDSObjectPicker
	{
		void Initialize([In]ref DSOP_INIT_INFO InitInfo);
		/// <summary>
		/// On success, ppdoSelection holds the user's selection as an IDataObject.
		/// </summary>
		void InvokeDialog([In]IntPtr hwndParent, ref IDataObject ppdoSelection);
	}
}
