// Stand-in for the Visual Studio Tools for Office runtime's add-in base (Microsoft.Office.Tools.AddInBase): the
// runtime creates the add-in with its host's services, initialises it, asks it for its ribbon and raises Startup and
// Shutdown. Start, GetRibbonExtensibility and Stop are what the program playing the host (Office and this runtime)
// calls, in that order.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
	public abstract class AddInBase
	{
		private readonly IServiceProvider hostServices;
		private IRibbonExtensibility ribbonExtensibility;

		/// <param name="hostServices">Hands out the host's objects (the host items) by their type.</param>
		protected AddInBase(IServiceProvider hostServices)
		{
			this.hostServices = hostServices;
		}

		public event EventHandler Startup;

		public event EventHandler Shutdown;

		/// <summary>Loads the add-in: initialises it, then raises Startup.</summary>
		public void Start()
		{
			Initialize();
			FinishInitialization();
			OnStartup();
		}

		/// <summary>The add-in's ribbon extensibility object; the host asks once and keeps it.</summary>
		public IRibbonExtensibility GetRibbonExtensibility()
		{
			if (ribbonExtensibility == null)
			{
				ribbonExtensibility = CreateRibbonExtensibilityObject();
			}
			return ribbonExtensibility;
		}

		/// <summary>Unloads the add-in: raises Shutdown.</summary>
		public void Stop()
		{
			OnShutdown();
		}

		protected virtual void Initialize()
		{
		}

		protected virtual void FinishInitialization()
		{
		}

		protected virtual void OnStartup()
		{
			Startup?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnShutdown()
		{
			Shutdown?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The object Office asks for ribbon XML and calls back; none by default.</summary>
		protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			return null;
		}

		/// <summary>The host's object of the given type.</summary>
		protected T GetHostItem<T>(Type type, string cookie)
		{
			object item = hostServices.GetService(type);
			if (item == null)
			{
				throw new InvalidOperationException("The host has no " + cookie + " of type " + type + ".");
			}
			return (T)item;
		}
	}
}
