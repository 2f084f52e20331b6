using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Extends ErrorProvider
	/// </summary>
	public class ExtendedErrorProvider : ErrorProvider
	{
		public ExtendedErrorProvider() : base()
		{

		}

		public ExtendedErrorProvider(IContainer container) : base(container)
		{

		}

		public ExtendedErrorProvider(ContainerControl containerControl) : base(containerControl)
		{

		}

		#region DataBinding custom event

		/// <summary>
		/// Raised when the error provider is bound.
		/// </summary>
		public event EventHandler DataBinding;

		/// <summary>
		/// Raises the DataBinding event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDataBinding(EventArgs e)
		{
			if(DataBinding != null)
				DataBinding(this, e);
		}

		#endregion

		/// <summary>
		/// Updates the binding and raises the DataBinding event.
		/// </summary>
		public new void UpdateBinding()
		{
			// Declared new, not override: calls through an ErrorProvider reference run the base
			// method and raise no DataBinding event.
			base.UpdateBinding ();
			// Raised only after the base rebinding has finished.
			OnDataBinding(EventArgs.Empty);
		}
	}
}
