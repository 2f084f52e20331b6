using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;
using System.Windows.Forms;
using TELTANOR.Components.Windows.Forms.ComTypes;

namespace TELTANOR.Components.Windows.Forms {
	/// <summary>
	/// Displays the Active Directory and other directory service objects that were selected by the user.
	/// </summary>
	[ToolboxBitmap(typeof(ActiveDirectoryObjectPickerDialog), "Resources.ActiveDirectoryObjectPickerDialog.bmp")]
	public class ActiveDirectoryObjectPickerDialog : CommonDialog {
		#region Member Variables
		private static readonly Guid clsID = new Guid("17d6ccd8-3b7b-11d2-b9e0-00c04fd8dbf7");
		private static readonly Guid iid = new Guid("0c87e64e-3b7a-11d2-b9e0-00c04fd8dbf7");
		private readonly Collection<ActiveDirectoryObject> selectedObjects = new Collection<ActiveDirectoryObject>();
		private DSOP_SCOPE_INIT_INFO scopeInfo;
		private bool initializeRequired;
		private IDSObjectPicker objectPicker;
		private int clipboard;
		private DSOP_INIT_INFO optionsInfo;

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ActiveDirectoryObjectPickerDialog"/> class.
		/// </summary>
		public unsafe ActiveDirectoryObjectPickerDialog() {
			initializeRequired = true;

			// Setup options structure.
			optionsInfo.cbSize = Marshal.SizeOf(optionsInfo);
			// Exactly one scope, scopeInfo, is passed to the picker.
			optionsInfo.cDsScopeInfos = 1;
			optionsInfo.cAttributesToFetch = 0;
			optionsInfo.apwzAttributeNames = null;

			// Setup scope structure
			scopeInfo.cbSize = Marshal.SizeOf(scopeInfo);
			scopeInfo.pwzADZPath = null;
			scopeInfo.pwzDcName = null;
			scopeInfo.hr = null;

			scopeInfo.flType = 3;
			scopeInfo.flScope = 1;
			// These defaults are repeated in Reset. Change both places together.
			scopeInfo.FilterFlags.flDownlevel = unchecked((int)0x80000001);
			scopeInfo.FilterFlags.Uplevel.flBothModes = 2;
			scopeInfo.FilterFlags.Uplevel.flMixedModeOnly = 2;
			scopeInfo.FilterFlags.Uplevel.flNativeModeOnly = 2;

			// Add pointer to scopeInfo in the optionsInfo structure.
			fixed(DSOP_SCOPE_INIT_INFO* dsi = &scopeInfo) {
				// The pointer to scopeInfo is taken inside a fixed block, but it stays in
				// optionsInfo after the block ends. Both structs are fields of this object, so the
				// address can go stale if the object is moved; RunDialog takes it again, pinned,
				// for the Initialize call.
				optionsInfo.aDsScopeInfos = dsi;
			}
			// The clipboard format is registered only at run time. In design mode it stays 0.
			if(!DesignMode)
				clipboard = NativeMethods.RegisterClipboardFormat("CFSTR_DSOP_DS_SELECTION_LIST");
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the selected objects as a collection of <see cref="ActiveDirectoryObject"/> items.
		/// </summary>
		public Collection<ActiveDirectoryObject> SelectedObjects {
			get {
				return selectedObjects;
			}
		}

		/// <summary>
		/// Gets or sets the dialog options in the form of a combination of <see cref="ActiveDirectoryObjectPickerDialogOptions"/> values.
		/// </summary>
		[Browsable(false)]
		public ActiveDirectoryObjectPickerDialogOptions Options {
			get {
				return (ActiveDirectoryObjectPickerDialogOptions)optionsInfo.flOptions;
			}
			set {
				initializeRequired = true;
				optionsInfo.flOptions = (int)value;
			}
		}

		/// <summary>
		/// Gets or sets target computer name.
		/// </summary>
		[
		DefaultValue(""),
		Description("Target computer")
		]
		public string TargetComputer {
			get {
				return optionsInfo.pwzTargetComputer;
			}
			set {
				initializeRequired = true;
				optionsInfo.pwzTargetComputer = value;
			}
		}

		/// <summary>
		/// Gets or sets the uplevel filter in the form of a combination of <see cref="ActiveDirectoryObjectPickerDialogUplevelFilters"/> values.
		/// </summary>
		[Browsable(false)]
		public ActiveDirectoryObjectPickerDialogUplevelFilters UplevelFilter {
			get {
				return (ActiveDirectoryObjectPickerDialogUplevelFilters)scopeInfo.FilterFlags.Uplevel.flBothModes;
			}
			set {
				initializeRequired = true;
				scopeInfo.FilterFlags.Uplevel.flBothModes = (int)value;
				scopeInfo.FilterFlags.Uplevel.flMixedModeOnly = (int)value;
				scopeInfo.FilterFlags.Uplevel.flNativeModeOnly = (int)value;
			}
		}

		/// <summary>
		/// Gets or sets the downlevel filter in the form of a combination of <see cref="ActiveDirectoryObjectPickerDialogDownlevelFilters"/> values.
		/// </summary>
		[Browsable(false)]
		public ActiveDirectoryObjectPickerDialogDownlevelFilters DownlevelFilter {
			get {
#pragma warning disable 675
#pragma warning disable 675
				// Adding 0x80000000 in long arithmetic clears the high bit that the stored
				// downlevel value always carries, so the default 0x80000001 reads back as 1.
				return (ActiveDirectoryObjectPickerDialogDownlevelFilters)(int)(scopeInfo.FilterFlags.flDownlevel + 0x80000000L);
			}
			set {
				initializeRequired = true;
#pragma warning disable 675
#pragma warning disable 675
				// The setter subtracts 0x80000000 to set the high bit again before storing; for
				// example, a value of 1 is stored as 0x80000001, which is the default.
				scopeInfo.FilterFlags.flDownlevel = (int)((int)value - 0x80000000L);
			}
		}

		/// <summary>
		/// Gets or sets the scope type in the form of a combination of <see cref="ActiveDirectoryObjectPickerDialogScopeTypes"/> values.
		/// </summary>
		[Browsable(false)]
		public ActiveDirectoryObjectPickerDialogScopeTypes ScopeType {
			get {
				return (ActiveDirectoryObjectPickerDialogScopeTypes)scopeInfo.flType;
			}
			set {
				initializeRequired = true;
				scopeInfo.flType = (int)value;
			}
		}

		/// <summary>
		/// Gets or sets the scopeformat in the form of a combination of <see cref="ActiveDirectoryObjectPickerDialogScopeFormats"/> values.
		/// </summary>
		[Browsable(false)]
		public ActiveDirectoryObjectPickerDialogScopeFormats ScopeFormat {
			get {
				return (ActiveDirectoryObjectPickerDialogScopeFormats)scopeInfo.flScope;
			}
			set {
				initializeRequired = true;
				scopeInfo.flScope = (int)value;
			}
		}
		#endregion

		#region Member functions

		/// <summary>
		/// Resets all properties to their default values.
		/// </summary>
		public override void Reset() {
			scopeInfo.flType = 3;
			scopeInfo.flScope = 1;
			scopeInfo.FilterFlags.flDownlevel = unchecked((int)0x80000001);
			scopeInfo.FilterFlags.Uplevel.flBothModes = 2;
			scopeInfo.FilterFlags.Uplevel.flMixedModeOnly = 2;
			scopeInfo.FilterFlags.Uplevel.flNativeModeOnly = 2;

			// Reset sets the target computer to an empty string, which differs from the null left
			// by the constructor.
			optionsInfo.pwzTargetComputer = "";
			initializeRequired = true;
		}

		/// <summary>
		/// Called by the <see cref="M:System.Windows.Forms.CommonDialog.ShowDialog"></see> method when a dialog box of this type is opened. 
		/// </summary>
		/// <param name="hwndOwner">The window handle of the owner window for the common dialog box. </param>
		/// <returns>
		/// true if the dialog box was successfully run; otherwise, false.
		/// </returns>
		protected override unsafe bool RunDialog(IntPtr hwndOwner) {
			if(objectPicker == null) {
				Guid clsid = clsID;
				Guid iid = ActiveDirectoryObjectPickerDialog.iid;
				// The picker object is created once and reused by every later ShowDialog call.
				objectPicker = (IDSObjectPicker) NativeMethods.CoCreateInstance(ref clsid, null, 5, ref iid);
			}
			// Initialize runs again only after a property setter or Reset has changed the options
			// or scope.
			if(initializeRequired) {
				fixed(DSOP_SCOPE_INIT_INFO* dsi = &scopeInfo) {
					optionsInfo.aDsScopeInfos = dsi;
					objectPicker.Initialize(ref optionsInfo);
				}
				initializeRequired = false;
			}

			ComTypes.IDataObject dataObject = null;
			objectPicker.InvokeDialog(hwndOwner, ref dataObject);

			FORMATETC format = new FORMATETC();
			STGMEDIUM stgmedium = new STGMEDIUM();
			stgmedium.unionmember = IntPtr.Zero;
			stgmedium.tymed = TYMED.TYMED_HGLOBAL;
			stgmedium.pUnkForRelease = IntPtr.Zero;
			format.cfFormat = (short)clipboard;
			format.ptd = IntPtr.Zero;
			format.lindex = -1;
			format.dwAspect = DVASPECT.DVASPECT_CONTENT;
			format.tymed = TYMED.TYMED_HGLOBAL;
			// The data object stays null when the user cancels, so no medium is read or released
			// in that case.
			if(dataObject != null) {
				dataObject.GetData(ref format, ref stgmedium);
				try {
					IntPtr ptr = NativeMethods.GlobalLock(stgmedium.unionmember);

					// Entries from earlier runs are cleared here, but only when the dialog
					// returned data. If it returned nothing, the previous selection is kept.
					selectedObjects.Clear();
					if(ptr != IntPtr.Zero) {
						try {
							// The first 32-bit value is the entry count. When it is zero or less,
							// the loop never runs and SelectedObjects stays empty.
							int num = Marshal.ReadInt32(ptr);
							if(num > 0) {
								// The selection list begins with two 32-bit counts, so the first
								// DS_SELECTION starts 8 bytes in.
								int num1 = Marshal.SizeOf(typeof(uint)) * 2;
								IntPtr ptr1 = new IntPtr(ptr.ToInt64() + num1);
								for(int i = 0;i < num;i++) {
									DS_SELECTION selection = (DS_SELECTION)Marshal.PtrToStructure(ptr1, typeof(DS_SELECTION));

									ActiveDirectoryObject activeDirectoryObject = new ActiveDirectoryObject();
									activeDirectoryObject.Name = selection.pwzName;
									activeDirectoryObject.UserPrincipalName = selection.pwzUPN;
									activeDirectoryObject.ClassName = selection.pwzClass;

									selectedObjects.Add(activeDirectoryObject);
									// Each entry is a fixed-size DS_SELECTION, so the next entry
									// starts one struct size further on.
									ptr1 = new IntPtr(ptr1.ToInt64() + Marshal.SizeOf(typeof(DS_SELECTION)));
								}
							}
						} finally {
							NativeMethods.GlobalUnlock(stgmedium.unionmember);
						}
					}
				} finally {
					// The storage medium is released even if reading the entries throws. The
					// unlock in the inner finally runs before this release.
					NativeMethods.ReleaseStgMedium(ref stgmedium);
				}
			}
			// A cancelled dialog returns no data object.
			return dataObject != null;
		}

		/// <summary>
		/// Disposes of the managed resources held by the <see cref="ActiveDirectoryObjectPickerDialog"/> object.
		/// </summary>
		/// <param name="disposing"><b>true</b> to release both managed and unmanaged resources, <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			// Only the reference is dropped. The COM object is not released explicitly.
			if(disposing)
				objectPicker = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
