using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Extends DataGridView
	/// </summary>
	public class ExtendedDataGridView : DataGridView
	{
		#region Private methods

		/// <summary>
		/// For a bound grid the pending edit on the data source's binding manager is cancelled too,
		/// not only the cell edit. Unbound grids only get CancelEdit.
		/// </summary>
		private void CancelCurrentEdit()
		{
			// Workaround to bug in DataGridView implementation
			if (this.DataSource != null)
			{
				BindingManagerBase bindingManagerBase = this.BindingContext[this.DataSource];
				bindingManagerBase.CancelCurrentEdit();
			}
			CancelEdit();
		}

		#endregion

		#region Private variables

		/// <summary>
		/// Starts as DefaultFont, so the parent fallback in Font only applies after Font is set to
		/// null.
		/// </summary>
		private Font font = DefaultFont;

		#endregion
    
		public ExtendedDataGridView() : base()
		{

		}

		/// <summary>
		/// Overridden to fall back to the parent's font when no font is set.
		/// </summary>
		public override Font Font
		{
			get
			{
                // With no parent, a null font is returned as is.
                if (font == null && Parent != null)
                {
                    return Parent.Font;
                }
                else
                {
                    return font;
                }
			}
			set
			{
				font = value;
			}
		}

		/// <summary>
		/// Overridden to cancel edit on Escape.
		/// </summary>
		[UIPermission(SecurityAction.LinkDemand, Window = UIPermissionWindow.AllWindows)]
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape is consumed only when the current row has uncommitted changes; otherwise
			// normal dialog-key handling runs.
			if (keyData == Keys.Escape && IsCurrentRowDirty)
			{
                CancelCurrentEdit();
				return true;
			}
			else
			{
                return base.ProcessDialogKey(keyData);
			}
		}

		/// <summary>
		/// Overridden to cancel edit on Escape.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
            if (e.KeyCode == Keys.Escape)
			{
				if (IsCurrentRowDirty)
				{
					CancelCurrentEdit();
				}
				// Escape is marked handled even on a clean row, yet still reaches the base
				// handler.
				e.Handled = true;
			}
			base.OnKeyDown (e);
		}

		/// <summary>
		/// DataGridView loses DataBindings when parent's Font property is set (or parent's StartPosition?)
		/// </summary>
		protected override void OnParentFontChanged(EventArgs e)
		{
		}
	}
}
