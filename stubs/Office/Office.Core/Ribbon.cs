// Stand-in for the Office core interop assembly's ribbon interfaces (Microsoft.Office.Core.IRibbonExtensibility,
// IRibbonUI, IRibbonControl): Office asks an add-in for its ribbon XML and calls the callbacks the XML names.
namespace Microsoft.Office.Core
{
	/// <summary>What an add-in hands Office so that Office can ask it for each ribbon's XML.</summary>
	public interface IRibbonExtensibility
	{
		string GetCustomUI(string RibbonID);
	}

	/// <summary>The loaded ribbon, handed to the onLoad callback.</summary>
	public interface IRibbonUI
	{
		/// <summary>Has Office call the callbacks of every control again.</summary>
		void Invalidate();

		void InvalidateControl(string ControlID);
	}

	/// <summary>The control a callback is made for.</summary>
	public interface IRibbonControl
	{
		/// <summary>The window; dynamic, as the interop type embedded in an add-in has it.</summary>
		dynamic Context { get; }

		string Tag { get; }
	}
}
