// Stand-in for the Office core interop assembly's command bars (Microsoft.Office.Core.CommandBars, CommandBar,
// CommandBarControls, CommandBarControl, CommandBarPopup): the menus of an Office window, whose commands an add-in
// finds by caption and runs.
using System.Collections;

namespace Microsoft.Office.Core
{
	/// <summary>A window's command bars.</summary>
	public interface CommandBars
	{
		/// <summary>The menu bar the window shows.</summary>
		CommandBar ActiveMenuBar { get; }
	}

	/// <summary>A bar of controls.</summary>
	public interface CommandBar
	{
		CommandBarControls Controls { get; }
	}

	/// <summary>The controls of a bar or a menu, in order.</summary>
	public interface CommandBarControls : IEnumerable
	{
		int Count { get; }
	}

	/// <summary>A control; its caption may hold an "&amp;" before its access key.</summary>
	public interface CommandBarControl
	{
		string Caption { get; }

		/// <summary>Runs the control's command, as a click does.</summary>
		void Execute();
	}

	/// <summary>A menu.</summary>
	public interface CommandBarPopup : CommandBarControl
	{
		CommandBarControls Controls { get; }

		/// <summary>Restores the menu's built-in controls.</summary>
		void Reset();
	}
}
