// In-memory Office objects that a program playing Office (an example or a test) creates and hands to an add-in's
// ribbon callbacks, in place of the COM objects Office hands out.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core.InMemory
{
	/// <summary>A loaded ribbon; records the controls the add-in invalidated.</summary>
	public class InMemoryRibbonUI : IRibbonUI
	{
		public List<string> InvalidatedControls { get; } = new List<string>();

		/// <summary>How often the add-in invalidated the whole ribbon.</summary>
		public int Invalidations { get; private set; }

		public void Invalidate()
		{
			Invalidations++;
		}

		public void InvalidateControl(string ControlID)
		{
			InvalidatedControls.Add(ControlID);
		}
	}

	/// <summary>A ribbon control with the id and tag its XML gave it, in the window (context) it is shown in.</summary>
	public class InMemoryRibbonControl : IRibbonControl
	{
		public InMemoryRibbonControl(string id, object context, string tag = null)
		{
			Id = id;
			Context = context;
			Tag = tag;
		}

		public string Id { get; }

		public dynamic Context { get; }

		public string Tag { get; }
	}

	/// <summary>A contact card for an address.</summary>
	public class InMemoryContactCard : IMsoContactCard
	{
		public InMemoryContactCard(string address, MsoContactCardAddressType addressType)
		{
			Address = address;
			AddressType = addressType;
		}

		public string Address { get; }

		public MsoContactCardAddressType AddressType { get; }
	}

	/// <summary>A window's command bars; its menu bar is the one the window shows.</summary>
	public class InMemoryCommandBars : CommandBars
	{
		public InMemoryCommandBars(params CommandBarControl[] menus)
		{
			ActiveMenuBar = new InMemoryCommandBar(menus);
		}

		public CommandBar ActiveMenuBar { get; }
	}

	public class InMemoryCommandBar : CommandBar
	{
		public InMemoryCommandBar(params CommandBarControl[] controls)
		{
			Controls = new InMemoryCommandBarControls(controls);
		}

		public CommandBarControls Controls { get; }
	}

	public class InMemoryCommandBarControls : List<CommandBarControl>, CommandBarControls
	{
		public InMemoryCommandBarControls(IEnumerable<CommandBarControl> controls) : base(controls)
		{
		}
	}

	/// <summary>A menu command; Execute runs the action it was made with and counts the runs.</summary>
	public class InMemoryCommandBarButton : CommandBarControl
	{
		private readonly Action action;

		public InMemoryCommandBarButton(string caption, Action action = null)
		{
			Caption = caption;
			this.action = action;
		}

		public string Caption { get; }

		public int Executions { get; private set; }

		public void Execute()
		{
			Executions++;
			action?.Invoke();
		}
	}

	/// <summary>A menu with its commands. They are the built-in ones, so Reset leaves them as they are.</summary>
	public class InMemoryCommandBarPopup : CommandBarPopup
	{
		public InMemoryCommandBarPopup(string caption, params CommandBarControl[] controls)
		{
			Caption = caption;
			Controls = new InMemoryCommandBarControls(controls);
		}

		public string Caption { get; }

		public CommandBarControls Controls { get; }

		/// <summary>Opening a menu changes nothing.</summary>
		public void Execute()
		{
		}

		public void Reset()
		{
		}
	}
}
