// Stand-in for WPF's PresentationFramework, which Mono lacks: the members that view models call (the application and
// its dispatcher, message boxes), so they run headless. Placed beside a program (or the tests) it is loaded for the
// missing assembly. A message box is not drawn: its caption and text are written to the trace (System.Diagnostics.Trace,
// category = caption) and it answers with its first button, as a user pressing Enter would.
using System.Diagnostics;
using System.Windows.Threading;

namespace System.Windows
{
	/// <summary>
	/// The running application; none until one is created.
	/// </summary>
	public class Application : DispatcherObject
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; private set; }
	}

	public enum MessageBoxButton
	{
		OK = 0,
		OKCancel = 1,
		YesNoCancel = 3,
		YesNo = 4
	}

	public enum MessageBoxImage
	{
		None = 0,
		Hand = 16,
		Error = 16,
		Stop = 16,
		Question = 32,
		Exclamation = 48,
		Warning = 48,
		Asterisk = 64,
		Information = 64
	}

	public enum MessageBoxResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7
	}

	public static class MessageBox
	{
		/// <summary>
		/// Writes the message to the trace and returns the result of the box's first button.
		/// </summary>
		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			Trace.WriteLine(messageBoxText, caption);
			return button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK;
		}
	}
}
