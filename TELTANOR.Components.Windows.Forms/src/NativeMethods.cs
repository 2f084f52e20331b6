/*
 * Each wrapper tests IsWindows and calls the private Win32 imports only on Windows. Off Windows,
 * window text, screen coordinates, combo box info, fonts, text colour, text measuring and text
 * drawing are emulated through Windows Forms and GDI+, and CoCreateInstance throws. The emulated
 * text path keeps a per-thread record of the font and colour last given to SelectObject and
 * SetTextColor for one device context, and DrawText and GetTextExtentPoint32 read that record.
 * Callers must therefore select the font and set the colour on a device context before drawing or
 * measuring on that same context.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Win32 calls of the controls (user32, gdi32, uxtheme, comctl32, ole32, kernel32). Off Windows
	/// these libraries do not exist: calls without a counterpart are skipped (they return 0), and the
	/// GDI text calls draw with managed GDI+ on the device context, so each control still shows.
	/// </summary>
	internal static class NativeMethods
	{
		#region Constants

		/// <summary>
		/// Message and flag values from the Win32 headers; they reach native code unchanged, so
		/// each must equal its header value exactly.
		/// </summary>
		public const int WM_HSCROLL = 0x114;
		public const int WM_VSCROLL = 0x115;
		public const int WM_ERASEBKGND = 0x14;
		public const int WM_MOUSEHWHEEL = 0x20E;
		public const int WM_THEMECHANGED = 0x31A;

		/// <summary>
		/// LVM_GETHEADER returns the list view's header control handle, which header messages such
		/// as HDM_SETIMAGELIST and the HDITEM messages then address.
		/// </summary>
		public const int LVM_DELETEALLITEMS = 0x1009;
		public const int LVM_GETHEADER = 0x101F;
		/// <summary>
		/// Passed as a column width, -2 sizes the column to fit both its contents and its header
		/// text.
		/// </summary>
		public const int LVSCW_AUTOSIZE_USEHEADER = -2;
		public const int HDM_SETIMAGELIST = 0x1208;
		/// <summary>
		/// HDI_ bits go in an HDITEM mask to mark which fields are valid; HDF_ bits go in its
		/// format field, where a sort arrow combines with an alignment, e.g. HDF_RIGHT | HDF_SORTUP
		/// = 0x401.
		/// </summary>
		public const int HDI_FORMAT = 0x4;
		public const int HDI_IMAGE = 0x20;
		public const int HDF_LEFT = 0x0;
		public const int HDF_RIGHT = 0x1;
		public const int HDF_CENTER = 0x2;
		public const int HDF_IMAGE = 0x800;
		public const int HDF_SORTUP = 0x400;
		public const int HDF_SORTDOWN = 0x200;

		/// <summary>
		/// Scroll bar selectors, and the SCROLLINFO mask bit that asks GetScrollInfo for the thumb
		/// position.
		/// </summary>
		public const int SIF_POS = 0x4;
		public const int SB_HORZ = 0;
		public const int SB_VERT = 1;

		/// <summary>
		/// Apart from DT_CALCRECT, which ManagedDrawText strips and handles itself, these equal the
		/// matching TextFormatFlags members, so a DrawText format can be cast straight to
		/// TextFormatFlags.
		/// </summary>
		public const int DT_LEFT = 0x0;
		public const int DT_CENTER = 0x1;
		public const int DT_RIGHT = 0x2;
		public const int DT_VCENTER = 0x4;
		public const int DT_BOTTOM = 0x8;
		public const int DT_SINGLELINE = 0x20;
		public const int DT_CALCRECT = 0x400;
		public const int DT_HIDEPREFIX = 0x100000;

		/// <summary>
		/// Theme part and state numbers; a state is paired only with its own part, e.g.
		/// BP_PUSHBUTTON with a PBS_ value and BP_GROUPBOX with a GBS_ value.
		/// </summary>
		public const int BP_PUSHBUTTON = 1;
		public const int BP_GROUPBOX = 4;
		public const int PBS_NORMAL = 1;
		public const int PBS_HOT = 2;
		public const int PBS_PRESSED = 3;
		public const int PBS_DISABLED = 4;
		public const int PBS_DEFAULTED = 5;
		public const int GBS_NORMAL = 1;
		public const int GBS_DISABLED = 2;
		public const int HP_HEADERITEM = 1;
		public const int HIS_NORMAL = 1;
		public const int HIS_HOT = 2;
		public const int HIS_PRESSED = 3;

		/// <summary>
		/// Passed as hWndInsertAfter to SetWindowPos, the handle value -1 places the window above
		/// all non-topmost windows.
		/// </summary>
		public static readonly HandleRef HWND_TOPMOST = new HandleRef(null, new IntPtr(-1));

		/// <summary>
		/// DrawText format flags.
		/// </summary>
		public enum DrawTextFormat : uint
		{
			/// <summary>
			/// The same values as the DT_ constants above, typed as uint to match the format
			/// parameter of DrawText.
			/// </summary>
			DT_LEFT = 0x0,
			DT_CENTER = 0x1,
			DT_RIGHT = 0x2,
			DT_CALCRECT = 0x400,
			DT_HIDEPREFIX = 0x100000
		}

		#endregion

		/// <summary>
		/// True where the Win32 libraries exist.
		/// </summary>
		internal static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		#region user32

		/// <summary>
		/// Off Windows every SendMessage overload returns IntPtr.Zero without sending anything, so
		/// a caller that reads a result, such as a header handle, gets zero.
		/// </summary>
		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return IsWindows ? Win32.SendMessage(hWnd, msg, wParam, lParam) : IntPtr.Zero;
		}

		/// <summary>
		/// Both int arguments are widened to IntPtr before the native call.
		/// </summary>
		public static IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, int lParam)
		{
			return IsWindows ? Win32.SendMessage(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam)) : IntPtr.Zero;
		}

		/// <summary>
		/// Sends a message whose lParam is an ANSI string (TTM_SETTITLEA).
		/// </summary>
		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, string lParam)
		{
			// The ANSI entry point converts the managed string to the system code page for the
			// duration of the call.
			return IsWindows ? Win32.SendMessageA(hWnd, msg, wParam, lParam) : IntPtr.Zero;
		}

		/// <summary>
		/// The ref overloads pass the record by address, so fields the window writes back appear in
		/// the caller's variable.
		/// </summary>
		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref TOOLINFO lParam)
		{
			return IsWindows ? Win32.SendMessage(hWnd, msg, wParam, ref lParam) : IntPtr.Zero;
		}

		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref HDITEM lParam)
		{
			return IsWindows ? Win32.SendMessage(hWnd, msg, wParam, ref lParam) : IntPtr.Zero;
		}

		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref EDITBALLOONTIP lParam)
		{
			return IsWindows ? Win32.SendMessage(hWnd, msg, wParam, ref lParam) : IntPtr.Zero;
		}

		/// <summary>
		/// Off Windows the point is converted through the control that owns the handle.
		/// </summary>
		public static bool ClientToScreen(IntPtr hWnd, ref POINT pt)
		{
			if (IsWindows)
				return Win32.ClientToScreen(hWnd, ref pt);
			// With no Windows Forms control behind the handle, the point stays unchanged and false
			// is returned.
			Control control = Control.FromHandle(hWnd);
			if (control == null)
				return false;
			// PointToScreen adds the control's screen origin; for example, (5, 5) in a control at
			// screen (100, 200) becomes (105, 205).
			Point point = control.PointToScreen(new Point(pt.x, pt.y));
			pt.x = point.X;
			pt.y = point.Y;
			return true;
		}

		public static int IsWindowVisible(IntPtr hWnd)
		{
			return IsWindows ? Win32.IsWindowVisible(hWnd) : 0;
		}

		public static bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, int flags)
		{
			// The && short-circuits, so off Windows the import is never reached and false comes
			// back.
			return IsWindows && Win32.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, flags);
		}

		public static bool EnableWindow(HandleRef hWnd, bool enable)
		{
			return IsWindows && Win32.EnableWindow(hWnd, enable);
		}

		/// <summary>
		/// Off Windows the text is the one of the control that owns the handle.
		/// </summary>
		public static int GetWindowText(HandleRef hWnd, StringBuilder text, int maxCount)
		{
			if (IsWindows)
				return Win32.GetWindowText(hWnd, text, maxCount);
			// The handle is looked up as a Windows Forms control; an unknown handle or null text
			// returns 0 and leaves the builder untouched.
			Control control = Control.FromHandle(hWnd.Handle);
			if (control == null || control.Text == null)
				return 0;
			// maxCount counts a terminating character, as in the native call, so at most maxCount
			// - 1 characters are copied; for example, "Hello" with maxCount 4 gives "Hel" and
			// returns 3.
			string value = control.Text.Length < maxCount ? control.Text : control.Text.Substring(0, maxCount - 1);
			// The text is appended, so the caller must pass an empty builder to get only the
			// window text.
			text.Append(value);
			return value.Length;
		}

		/// <summary>
		/// Off Windows a combo box has no edit child window: its own handle stands for the edit.
		/// </summary>
		public static bool GetComboBoxInfo(HandleRef hWnd, ref COMBOBOXINFO info)
		{
			if (IsWindows)
				return Win32.GetComboBoxInfo(hWnd, ref info);
			// Only the two handle fields are written; the other fields of info keep the caller's
			// values.
			info.hwndCombo = hWnd.Handle;
			info.hwndEdit = hWnd.Handle;
			return true;
		}

		public static bool ShowWindow(IntPtr hWnd, uint nCmdShow)
		{
			return IsWindows && Win32.ShowWindow(hWnd, nCmdShow);
		}

		public static IntPtr GetSystemMenu(HandleRef hWnd, bool revert)
		{
			// Off Windows there is no system menu; the zero handle goes on to AppendMenu, which
			// returns false there anyway.
			return IsWindows ? Win32.GetSystemMenu(hWnd, revert) : IntPtr.Zero;
		}

		public static bool AppendMenu(HandleRef hMenu, int flags, int newItemId, string newItem)
		{
			return IsWindows && Win32.AppendMenu(hMenu, flags, newItemId, newItem);
		}

		public static bool MessageBeep(uint type)
		{
			return IsWindows && Win32.MessageBeep(type);
		}

		public static bool GetScrollInfo(HandleRef hWnd, int bar, SCROLLINFO scrollInfo)
		{
			// Off Windows scrollInfo is not filled, so its fields keep the values the caller set.
			return IsWindows && Win32.GetScrollInfo(hWnd, bar, scrollInfo);
		}

		public static int DrawText(HandleRef hDC, string text, int count, ref RECT rect, uint format)
		{
			if (IsWindows)
				return Win32.DrawText(hDC, text, count, ref rect, format);
			// The RECT is turned into a Rectangle from its four edges and written back afterwards,
			// so a DT_CALCRECT call updates the caller's right and bottom edges.
			Rectangle bounds = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
			int height = ManagedDrawText(hDC, text, count, ref bounds, format);
			rect = new RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			return height;
		}

		/// <summary>
		/// The rectangle is read as left, top, right and bottom, as the native call reads it.
		/// </summary>
		public static int DrawText(HandleRef hDC, string text, int count, ref Rectangle rect, uint format)
		{
			if (IsWindows)
				return Win32.DrawText(hDC, text, count, ref rect, format);
			// Width and Height carry the right and bottom edges here: Rectangle (10, 20, 110, 50)
			// means left 10, top 20, right 110, bottom 50, which is a 100 by 30 area.
			Rectangle bounds = Rectangle.FromLTRB(rect.X, rect.Y, rect.Width, rect.Height);
			int height = ManagedDrawText(hDC, text, count, ref bounds, format);
			// The result is written back in the same edge layout, so Width and Height again hold
			// the right and bottom edges.
			rect = new Rectangle(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			return height;
		}

		public static int RegisterClipboardFormat(string format)
		{
			return IsWindows ? Win32.RegisterClipboardFormat(format) : 0;
		}

		#endregion

		#region gdi32

		/// <summary>
		/// Off Windows only fonts are tracked: the font is the object that the handle wraps.
		/// </summary>
		public static IntPtr SelectObject(HandleRef hDC, HandleRef hObject)
		{
			if (IsWindows)
				return Win32.SelectObject(hDC, hObject);
			// Only a HandleRef whose wrapper object is a Font changes the tracked font; other
			// objects are ignored.
			Font font = hObject.Wrapper as Font;
			if (font != null)
				GetDeviceContextState(hDC.Handle).Font = font;
			// Zero is returned instead of the previously selected object, so restoring the old
			// object with this result has no effect off Windows.
			return IntPtr.Zero;
		}

		public static bool DeleteObject(HandleRef hObject)
		{
			return IsWindows && Win32.DeleteObject(hObject);
		}

		public static int SetBkMode(HandleRef hDC, int mode)
		{
			return IsWindows ? Win32.SetBkMode(hDC, mode) : 0;
		}

		public static int SetTextColor(HandleRef hDC, COLORREF color)
		{
			if (IsWindows)
				return Win32.SetTextColor(hDC, color);
			// Only the red, green and blue parts are kept, at full opacity, and 0 is returned
			// instead of the previous colour.
			GetDeviceContextState(hDC.Handle).Color = Color.FromArgb(color.r, color.g, color.b);
			return 0;
		}

		public static int ExcludeClipRect(HandleRef hDC, int left, int top, int right, int bottom)
		{
			return IsWindows ? Win32.ExcludeClipRect(hDC, left, top, right, bottom) : 0;
		}

		public static bool GetTextExtentPoint32(HandleRef hDC, string text, int count, ref Size size)
		{
			if (IsWindows)
				return Win32.GetTextExtentPoint32(hDC, text, count, ref size);
			// Measures with the font last selected on this device context, or Control.DefaultFont
			// if none was selected; count must not exceed the text length for Substring, and
			// NoPadding with SingleLine gives the size of the bare characters on one line.
			size = System.Windows.Forms.TextRenderer.MeasureText(text.Substring(0, count), GetDeviceContextState(hDC.Handle).Font,
				Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
			return true;
		}

		#endregion

		#region uxtheme, comctl32

		/// <summary>
		/// Off Windows the theme handle is zero, the same value the native call returns when no
		/// theme applies.
		/// </summary>
		public static IntPtr OpenThemeData(HandleRef hWnd, string classList)
		{
			return IsWindows ? Win32.OpenThemeData(hWnd, classList) : IntPtr.Zero;
		}

		public static int CloseThemeData(HandleRef hTheme)
		{
			return IsWindows ? Win32.CloseThemeData(hTheme) : 0;
		}

		public static int DrawThemeBackground(HandleRef hTheme, HandleRef hDC, int partId, int stateId, ref RECT rect, ref RECT clipRect)
		{
			return IsWindows ? Win32.DrawThemeBackground(hTheme, hDC, partId, stateId, ref rect, ref clipRect) : 0;
		}

		public static int DrawThemeBackground(HandleRef hTheme, HandleRef hDC, int partId, int stateId, ref Rectangle rect, ref Rectangle clipRect)
		{
			return IsWindows ? Win32.DrawThemeBackground(hTheme, hDC, partId, stateId, ref rect, ref clipRect) : 0;
		}

		public static int DrawThemeParentBackground(HandleRef hWnd, HandleRef hDC, ref Rectangle rect)
		{
			return IsWindows ? Win32.DrawThemeParentBackground(hWnd, hDC, ref rect) : 0;
		}

		public static int DrawThemeParentBackground(HandleRef hWnd, HandleRef hDC, ref RECT rect)
		{
			return IsWindows ? Win32.DrawThemeParentBackground(hWnd, hDC, ref rect) : 0;
		}

		public static int DrawThemeText(HandleRef hTheme, HandleRef hDC, int partId, int stateId, string text, int charCount, int textFlags, int textFlags2, ref Rectangle rect)
		{
			return IsWindows ? Win32.DrawThemeText(hTheme, hDC, partId, stateId, text, charCount, textFlags, textFlags2, ref rect) : 0;
		}

		/// <summary>
		/// Both theme queries report false off Windows, as if no visual style were active.
		/// </summary>
		public static bool IsThemeActive()
		{
			return IsWindows && Win32.IsThemeActive();
		}

		public static bool IsAppThemed()
		{
			return IsWindows && Win32.IsAppThemed();
		}

		public static int DllGetVersion(ref DLLVERSIONINFO version)
		{
			// Off Windows version stays as passed in and 0 is returned.
			return IsWindows ? Win32.DllGetVersion(ref version) : 0;
		}

		#endregion

		#region ole32, kernel32

		public static object CoCreateInstance(ref Guid clsid, object outer, int context, ref Guid iid)
		{
			// This is the one wrapper that throws off Windows, because a zero result would leave
			// the caller with a null COM object.
			if (!IsWindows)
				throw new PlatformNotSupportedException("The directory object picker is a Windows component.");
			// PreserveSig = false on the import turns a failing HRESULT into a thrown exception
			// instead of a return code.
			return Win32.CoCreateInstance(ref clsid, outer, context, ref iid);
		}

		public static IntPtr GlobalLock(IntPtr hMem)
		{
			// Off Windows GlobalLock yields a zero pointer and GlobalUnlock returns false, so no
			// clipboard or drag data can be read through them.
			return IsWindows ? Win32.GlobalLock(hMem) : IntPtr.Zero;
		}

		public static bool GlobalUnlock(IntPtr hMem)
		{
			return IsWindows && Win32.GlobalUnlock(hMem);
		}

		public static void ReleaseStgMedium(ref STGMEDIUM medium)
		{
			// Off Windows the medium is not released.
			if (IsWindows)
				Win32.ReleaseStgMedium(ref medium);
		}

		#endregion

		#region Managed text drawing (off Windows)

		/// <summary>
		/// Font and text colour selected into one device context.
		/// </summary>
		private sealed class DeviceContextState
		{
			/// <summary>
			/// The device context this state belongs to; any other handle starts a fresh state.
			/// </summary>
			public IntPtr HDC;
			/// <summary>
			/// These defaults hold until SelectObject or SetTextColor is called for the same
			/// handle.
			/// </summary>
			public Font Font = Control.DefaultFont;
			public Color Color = SystemColors.ControlText;
		}

		/// <summary>
		/// Controls paint one at a time on the UI thread, so the state of the last device context is kept.
		/// </summary>
		[ThreadStatic]
		private static DeviceContextState deviceContextState;

		/// <summary>
		/// A different handle replaces the cached state, so the font and colour set on one device
		/// context are lost once another is used, even if drawing returns to the first.
		/// </summary>
		private static DeviceContextState GetDeviceContextState(IntPtr hDC)
		{
			if (deviceContextState == null || deviceContextState.HDC != hDC)
				deviceContextState = new DeviceContextState { HDC = hDC };
			return deviceContextState;
		}

		/// <summary>
		/// Draws (or with DT_CALCRECT measures) the text as DrawText does. The DT_ values are those of
		/// <see cref="TextFormatFlags"/>.
		/// </summary>
		private static int ManagedDrawText(HandleRef hDC, string text, int count, ref Rectangle bounds, uint format)
		{
			DeviceContextState state = GetDeviceContextState(hDC.Handle);
			// A negative count (DrawText takes -1 for the whole string), or one at or past the
			// length, keeps all the text; otherwise only the first count characters are drawn,
			// e.g. count 3 on "Hello" gives "Hel".
			if (count >= 0 && count < text.Length)
				text = text.Substring(0, count);
			// DT_CALCRECT is cleared before the cast because here it only chooses between
			// measuring and drawing.
			TextFormatFlags flags = (TextFormatFlags)(format & ~(uint)DT_CALCRECT);
			// DrawText breaks lines only at line breaks unless asked to wrap; Mono's TextRenderer wraps.
			if ((flags & TextFormatFlags.WordBreak) == 0 && text.IndexOf('\n') < 0)
				flags |= TextFormatFlags.SingleLine;
			if ((format & DT_CALCRECT) != 0)
			{
				// The proposed size keeps the caller's width and leaves the height open, so
				// wrapped text grows downward; the location of bounds stays and only its size
				// changes.
				Size size = System.Windows.Forms.TextRenderer.MeasureText(text, state.Font, new Size(bounds.Width, int.MaxValue), flags);
				bounds.Size = size;
				return size.Height;
			}
			// Graphics.FromHdc draws onto the caller's device context, and the Graphics is
			// disposed before returning, which leaves the context with the caller.
			using (Graphics graphics = Graphics.FromHdc(hDC.Handle))
			{
				System.Windows.Forms.TextRenderer.DrawText(graphics, text, state.Font, bounds, state.Color, flags);
			}
			// Drawing returns the height of the given bounds, not the height of the drawn text.
			return bounds.Height;
		}

		#endregion

		#region Imports

		/// <summary>
		/// P/Invoke binds each import at its first call, and these imports are only called behind
		/// IsWindows, so the DLLs are never loaded off Windows.
		/// </summary>
		private static class Win32
		{
			/// <summary>
			/// Unicode marshalling binds to the W entry points such as SendMessageW, because
			/// ExactSpelling is not set.
			/// </summary>
			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

			/// <summary>
			/// The explicit A entry point with ANSI marshalling serves messages that take a string
			/// in the system code page.
			/// </summary>
			[DllImport("user32.dll", CharSet = CharSet.Ansi, EntryPoint = "SendMessageA")]
			public static extern IntPtr SendMessageA(HandleRef hWnd, int msg, IntPtr wParam, string lParam);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref TOOLINFO lParam);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref EDITBALLOONTIP lParam);

			[DllImport("user32.dll")]
			public static extern bool ClientToScreen(IntPtr hWnd, ref POINT pt);

			[DllImport("user32.dll")]
			public static extern int IsWindowVisible(IntPtr hWnd);

			[DllImport("user32.dll")]
			public static extern bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, int flags);

			[DllImport("user32.dll")]
			public static extern bool EnableWindow(HandleRef hWnd, bool enable);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern int GetWindowText(HandleRef hWnd, StringBuilder text, int maxCount);

			[DllImport("user32.dll")]
			public static extern bool GetComboBoxInfo(HandleRef hWnd, ref COMBOBOXINFO info);

			[DllImport("user32.dll")]
			public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

			[DllImport("user32.dll")]
			public static extern IntPtr GetSystemMenu(HandleRef hWnd, bool revert);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern bool AppendMenu(HandleRef hMenu, int flags, int newItemId, string newItem);

			[DllImport("user32.dll")]
			public static extern bool MessageBeep(uint type);

			/// <summary>
			/// [In, Out] copies the SCROLLINFO fields back after the call, which is how the value
			/// the mask asks for reaches the caller.
			/// </summary>
			[DllImport("user32.dll")]
			public static extern bool GetScrollInfo(HandleRef hWnd, int bar, [In, Out] SCROLLINFO scrollInfo);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern int DrawText(HandleRef hDC, string text, int count, ref RECT rect, uint format);

			/// <summary>
			/// Rectangle is laid out as X, Y, Width, Height, and the native function reads those
			/// four ints as left, top, right and bottom.
			/// </summary>
			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern int DrawText(HandleRef hDC, string text, int count, ref Rectangle rect, uint format);

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern int RegisterClipboardFormat(string format);

			[DllImport("gdi32.dll")]
			public static extern IntPtr SelectObject(HandleRef hDC, HandleRef hObject);

			[DllImport("gdi32.dll")]
			public static extern bool DeleteObject(HandleRef hObject);

			[DllImport("gdi32.dll")]
			public static extern int SetBkMode(HandleRef hDC, int mode);

			[DllImport("gdi32.dll")]
			public static extern int SetTextColor(HandleRef hDC, COLORREF color);

			[DllImport("gdi32.dll")]
			public static extern int ExcludeClipRect(HandleRef hDC, int left, int top, int right, int bottom);

			/// <summary>
			/// The extent returns through Size as width then height, in the same order as the
			/// native SIZE record.
			/// </summary>
			[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
			public static extern bool GetTextExtentPoint32(HandleRef hDC, string text, int count, ref Size size);

			[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr OpenThemeData(HandleRef hWnd, string classList);

			[DllImport("uxtheme.dll")]
			public static extern int CloseThemeData(HandleRef hTheme);

			[DllImport("uxtheme.dll")]
			public static extern int DrawThemeBackground(HandleRef hTheme, HandleRef hDC, int partId, int stateId, ref RECT rect, ref RECT clipRect);

			[DllImport("uxtheme.dll")]
			public static extern int DrawThemeBackground(HandleRef hTheme, HandleRef hDC, int partId, int stateId, ref Rectangle rect, ref Rectangle clipRect);

			[DllImport("uxtheme.dll")]
			public static extern int DrawThemeParentBackground(HandleRef hWnd, HandleRef hDC, ref Rectangle rect);

			[DllImport("uxtheme.dll")]
			public static extern int DrawThemeParentBackground(HandleRef hWnd, HandleRef hDC, ref RECT rect);

			[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
			public static extern int DrawThemeText(HandleRef hTheme, HandleRef hDC, int partId, int stateId, string text, int charCount, int textFlags, int textFlags2, ref Rectangle rect);

			[DllImport("uxtheme.dll")]
			public static extern bool IsThemeActive();

			[DllImport("uxtheme.dll")]
			public static extern bool IsAppThemed();

			[DllImport("comctl32.dll")]
			public static extern int DllGetVersion(ref DLLVERSIONINFO version);

			[DllImport("ole32.dll", PreserveSig = false)]
			[return: MarshalAs(UnmanagedType.Interface)]
			public static extern object CoCreateInstance(ref Guid clsid, [MarshalAs(UnmanagedType.Interface)] object outer, int context, ref Guid iid);

			[DllImport("kernel32.dll")]
			public static extern IntPtr GlobalLock(IntPtr hMem);

			[DllImport("kernel32.dll")]
			public static extern bool GlobalUnlock(IntPtr hMem);

			[DllImport("ole32.dll")]
			public static extern void ReleaseStgMedium(ref STGMEDIUM medium);
		}

		#endregion
	}
}
