using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// 	ExtendedDataGridComboBox is a combobox that ignores key up messages.
	/// 	This prevents editing on a ExtendedDataGrid from being lost when the
	/// 	combobox control is part of a grid.
	/// </summary>
	internal class ExtendedDataGridComboBox : ComboBox
	{
		private System.ComponentModel.Container components = null;
	
		/// <summary>
		/// 	Initializes a new instance of the ExtendedDataGridComboBox class.
		/// </summary>
		public ExtendedDataGridComboBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 	Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

		}
		#endregion

		/// <summary>
		/// 	Passes on every message except key up messages.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			// Key-up messages are swallowed so the grid does not lose the edit when a key is
			// released in the combo box; every other message passes through.
			if (m.Msg != 0x0101) // WM_KEYUP
			{
				base.WndProc(ref m);
			}
		}
	}
}
