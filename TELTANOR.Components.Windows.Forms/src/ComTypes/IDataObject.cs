/*
 * Redeclares the COM IDataObject with the standard FORMATETC and STGMEDIUM types. The methods
 * return void, so a failing HRESULT surfaces as a COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TELTANOR.Components.Windows.Forms.ComTypes
{
	/// <summary>
	/// The members must stay in this order because COM calls them by vtable slot.
	/// </summary>
	[GuidAttribute("0000010e-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDataObject
	{
		/// <summary>
		/// The STGMEDIUM filled here belongs to the caller, who must release it.
		/// </summary>
		void GetData(ref FORMATETC pFormatc, ref STGMEDIUM pStg);
		void GetDataHere(ref FORMATETC pFormatc, ref STGMEDIUM pStg);
		void QueryGetData(ref FORMATETC pFormatc);
		void GetCanonicalFormatEtc(ref FORMATETC pFormatcIn, ref FORMATETC pFormatcOut);
		void SetData(ref FORMATETC pFormatc, ref STGMEDIUM pStg, bool fRelease);
		void EnumFormatEtc(int dwDirection, ref IntPtr ppEnumFormat);
		void DAdvise(ref FORMATETC pFormat, 
						 int advf, 
						 ref IntPtr pAdvSink, 
						 ref int pdfConnection);
		void DUnadvise(int dwConnection);
		void EnumDAdvise(ref IntPtr ppEnumAdvise);
	}
}
