// In-memory Office objects that a program playing Office (an example or a test) creates and hands to an add-in's
// ribbon callbacks, in place of the COM objects Office hands out.
using System.Collections.Generic;

namespace Microsoft.Office.Core.InMemory
{
	/// <summary>A loaded ribbon; records the controls the add-in invalidated.</summary>
	public class InMemoryRibbonUI : IRibbonUI
	{
		public List<string> InvalidatedControls { get; } = new List<string>();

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

		public object Context { get; }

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
}
