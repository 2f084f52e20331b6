using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// 	Provides a button column for DataGrid. Because the default button column
	/// 	would not display a button unless there is a value in the cell.
	/// </summary>
	public class ExtendedDataGridButtonColumn : DataGridColumnStyle
	{
		/// <summary>
		/// The theme handle is opened lazily on first themed paint and closed only in Dispose, so
		/// one handle is reused for every cell.
		/// </summary>
		IntPtr hTheme = IntPtr.Zero;
		Button button = new Button();

		/// <summary>
		/// Row and column of the cell under the mouse, or -1 when the mouse is not over a cell of
		/// this column; Paint draws the hot state for mouseOverRow.
		/// </summary>
		int mouseOverRow = -1;
		int mouseOverColumn = -1;

		/// <summary>
		/// Initializes a new instance of the ExtendedDataGridButtonColumn class.
		/// </summary>
		public ExtendedDataGridButtonColumn()
		{
			InitializeComponent();
			button.FlatStyle = FlatStyle.System;
			button.Visible = false;
			// Read-only because the button is the only editor; Commit never writes back to the
			// data.
			ReadOnly = true;
			NullText = "...";
		}

		/// <summary>
		/// 	Gets the <see cref="Button" /> used to display the button.
		/// </summary>
		[Browsable(false)]
		public Button Button
		{
			get { return button; }
		}

		/// <summary>
		/// 	Gets or sets the text that is displayed on the <see cref="ExtendedDataGridButtonColumn" />.
		/// </summary>
		[DefaultValue("...")]
		public override string NullText
		{
			get { return base.NullText; }
			set { base.NullText = value; }
		}

		/// <summary>
		/// 	What to do when the column is clicked.
		/// </summary>
		public event EventHandler Click
		{
			// Handlers attach to the single shared Button, so one Click serves every row; the row
			// clicked must be read from the grid's current cell.
			add { button.Click += value; }
			remove { button.Click -= value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (hTheme != IntPtr.Zero)
				{
					HandleRef handle = new HandleRef(this, hTheme);
					NativeMethods.CloseThemeData(handle);
				}

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private System.ComponentModel.Container components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		#endregion

		/// <summary>
		/// 	Abort editing and hide the button control.
		/// </summary>
		/// <param name="rowNum"></param>
		protected override void Abort(int rowNum)
		{
			button.Hide();
		}

		/// <summary>
		/// 	We don't actually need to commit anything.
		/// </summary>
		/// <param name="dataSource"></param>
		/// <param name="rowNum"></param>
		/// <returns></returns>
		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			return false;
		}

		/// <summary>
		/// 	Hide the button control.
		/// </summary>
		protected override void ConcedeFocus()
		{
			button.Hide();
			base.ConcedeFocus ();
		}

		/// <summary>
		/// 	Position and show the button control to appear like the cell is being edited.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="bounds"></param>
		/// <param name="readOnly"></param>
		/// <param name="instantText"></param>
		/// <param name="cellIsVisible"></param>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			// The button is re-parented to the grid on every edit, so it follows the grid even if
			// the table style moves to another grid.
			button.Parent = this.DataGridTableStyle.DataGrid;
			button.Text = GetText(source, rowNum);
			button.Location = bounds.Location;
			button.Size = bounds.Size;
			button.BringToFront();
			button.Show();
			button.Focus();
		}

		/// <summary>
		/// 	Get the minimum height of the column, which is the button plus two.
		/// </summary>
		protected override int GetMinimumHeight()
		{
			// The extra two pixels leave room for the grid lines above and below the button.
			return button.Height + 2;
		}

		/// <summary>
		/// 	Get the preferred height of the column, which is the button plus two.
		/// </summary>
		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return button.Height + 2;
		}

		/// <summary>
		/// 	Get the preferred size of the column, which is the button plus two.
		/// </summary>
		protected override Size GetPreferredSize(Graphics g, object value)
		{
			return new Size(button.Width, button.Height + 2);
		}

		/// <summary>
		/// 	Paints the column using the ButtonState.Normal state.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bounds"></param>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
		{
			this.Paint(g, bounds, source, rowNum, false);
		}
		
		/// <summary>
		/// 	Paints the column using the ButtonState.Normal state.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bounds"></param>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="alignToRight"></param>

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
		{
			SolidBrush bkGround = new SolidBrush(this.DataGridTableStyle.BackColor);
			SolidBrush foreGround = new SolidBrush(this.DataGridTableStyle.ForeColor);
			Paint(g, bounds, source, rowNum, bkGround, foreGround, false);
			bkGround.Dispose ();
			foreGround.Dispose ();
		}

		/// <summary>
		/// 	The drawing code.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bounds"></param>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="backBrush"></param>
		/// <param name="foreBrush"></param>
		/// <param name="alignToRight"></param>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			// The classic button is drawn over the filled background only when themes are off; the
			// themed path below draws its own background instead.
			g.FillRectangle(backBrush, bounds);
			// if the theme library is not themed use the CP library
			if (!ThemeHelpers.IsCompatibleOS() || !ThemeHelpers.IsApplicationThemed())
				ControlPaint.DrawButton(g, bounds.X, bounds.Y, bounds.Width, bounds.Height, ButtonState.Normal);
			// From here until ReleaseHdc the Graphics object must not be used, since GDI calls go
			// straight to this device context.
			IntPtr hdc = g.GetHdc();
			HandleRef hGraphics = new HandleRef(g, hdc);
			RECT rc = new RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			HandleRef hWnd = new HandleRef(DataGridTableStyle.DataGrid, DataGridTableStyle.DataGrid.Handle);
			// paint themed
			if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed())
			{
				// OpenThemeData is only tried when themes are on, so with themes off hTheme stays
				// zero and no themed background is drawn.
				if (hTheme == IntPtr.Zero)
					hTheme = NativeMethods.OpenThemeData(hWnd, "Button");
			}

			// if there's an hTheme, draw the background
			if (hTheme != IntPtr.Zero)
			{
				HandleRef handleThemeRef = new HandleRef(DataGridTableStyle.DataGrid, hTheme);
				// The push button part, hot for the hovered row and normal otherwise.
				NativeMethods.DrawThemeBackground(handleThemeRef, hGraphics, NativeMethods.BP_PUSHBUTTON, ((this.mouseOverRow == rowNum) ? NativeMethods.PBS_HOT : NativeMethods.PBS_NORMAL), ref rc, ref rc);
			}

			string text = GetText (source, rowNum);

			// Text is copied to the button only when it differs and the button is hidden; Edit sets
			// the text of the edited row before showing it.
			if (!button.Visible && button.Text != text)
				button.Text = text;
			
			// ToHfont creates a new GDI font each paint; it is deleted after the old font is
			// selected back in.
			IntPtr hFont = button.Font.ToHfont();
			HandleRef hFontRef = new HandleRef(button.Font, hFont); 
			IntPtr oldFontPtr = NativeMethods.SelectObject(hGraphics, hFontRef);

			// The two switches build one flag set: the first picks the horizontal alignment, the
			// second the vertical; left and top add nothing.
			uint textFormatFlag = (uint) DrawTextFormatFlags.ExternalLeading;
			switch (button.TextAlign)
			{
				case System.Drawing.ContentAlignment.TopLeft:
				case System.Drawing.ContentAlignment.MiddleLeft:
				case System.Drawing.ContentAlignment.BottomLeft:
					textFormatFlag = textFormatFlag;
					break;
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.BottomCenter:
					textFormatFlag |= (uint) DrawTextFormatFlags.Centered;
					break;
				case System.Drawing.ContentAlignment.TopRight:
				case System.Drawing.ContentAlignment.MiddleRight:
				case System.Drawing.ContentAlignment.BottomRight:
					textFormatFlag |= (uint) DrawTextFormatFlags.Right;
					break;
			}

			switch (button.TextAlign)
			{
				case System.Drawing.ContentAlignment.TopLeft:
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.TopRight:
					textFormatFlag = textFormatFlag;
					break;
				case System.Drawing.ContentAlignment.MiddleLeft:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.MiddleRight:
					textFormatFlag |= (uint) DrawTextFormatFlags.VerticalCentered;
					break;
				case System.Drawing.ContentAlignment.BottomLeft:
				case System.Drawing.ContentAlignment.BottomCenter:
				case System.Drawing.ContentAlignment.BottomRight:
					textFormatFlag |= (uint) DrawTextFormatFlags.Bottom;
					break;
			}

			// set the background mode
			NativeMethods.SetBkMode(hGraphics, 1 /* TRANSPARENT */);

			// text color
			COLORREF cr = new COLORREF();
			// Button text is always drawn black, whatever the grid's fore color.
			cr.r = 0; cr.b = 0; cr.g = 0;
			NativeMethods.SetTextColor(hGraphics, cr);

			NativeMethods.DrawText(hGraphics, text, text.Length, ref rc, textFormatFlag);
			HandleRef oldFontPtrRef = new HandleRef(button.Font, oldFontPtr);
			NativeMethods.SelectObject(hGraphics, oldFontPtrRef);
			NativeMethods.DeleteObject(hFontRef);
			// ReleaseHdc must run last, after the font is restored and deleted, or the Graphics
			// stays locked.
			g.ReleaseHdc(hdc);
		}

		/// <summary>
		/// 	Get the text to be displayed on the button. If the value is null or DBNull
		/// 	the "NullText" is used instead.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <returns></returns>
		private string GetText(CurrencyManager source, int rowNum)
		{
			object obj = GetColumnValueAtRow(source, rowNum);

			string text;

			// Both null and DBNull show NullText, which defaults to "...", so an empty cell still
			// shows a labelled button.
			if (obj == null || obj == DBNull.Value)
			{
				text = NullText;
			}
			else
			{
				text = obj.ToString ();
			}
			return text;
		}

		/// <summary>
		/// 	Adds a EventHandler to DataGrid.MoueMove and DataGrid.MouseLeve
		/// 	for keeping track of mouse location so button can be drawn
		/// 	in pressed state when the mouse is over the button.
		/// </summary>
		/// <param name="dataGrid"></param>
		protected override void SetDataGridInColumn(DataGrid dataGrid)
		{
			base.SetDataGridInColumn (dataGrid);
			// Mono also calls this while the table style has no grid yet.
			if (dataGrid == null)
				return;
			// These handlers are added each time the column joins a grid and are never removed.
			dataGrid.MouseMove += new MouseEventHandler(dataGrid_MouseMove);
			dataGrid.MouseLeave += new EventHandler(dataGrid_MouseLeave);
		}

		private void dataGrid_MouseMove(object sender, MouseEventArgs e)
		{
			// if theme library is not themed don't do this
			if (!ThemeHelpers.IsCompatibleOS() || !ThemeHelpers.IsApplicationThemed())
				return;

			Point point = new Point (e.X, e.Y);

			DataGrid.HitTestInfo hti = this.DataGridTableStyle.DataGrid.HitTest(point);
			// Cell changes inside other columns are ignored; only moves that change row, or enter
			// or leave this column, trigger repaints.
			if (hti.Row != mouseOverRow || 
				hti.Column != mouseOverColumn && 
				(hti.Column == -1 || 
				mouseOverColumn == -1 ||
				this.DataGridTableStyle.GridColumnStyles[hti.Column] == this ||
				this.DataGridTableStyle.GridColumnStyles[mouseOverColumn] == this
				)
			    )
			{
				int oldRow = mouseOverRow;				
				int tempOldCol = -1;
				if (hti.Type == DataGrid.HitTestType.Cell && this.DataGridTableStyle.GridColumnStyles[hti.Column] == this)
				{
					mouseOverRow = hti.Row;					
					tempOldCol = hti.Column;
				}

				else
				{
					mouseOverRow = -1;					
				}
				// The old hovered cell is repainted first to clear its hot state, then the new one
				// to show it.
				if (oldRow != -1 && mouseOverColumn != -1)
				{
					this.DataGridTableStyle.DataGrid.Invalidate(this.DataGridTableStyle.DataGrid.GetCellBounds(oldRow, mouseOverColumn));
				}
				// If the new row is -1, it means that we are no longer over the control
				if(hti.Row != -1 && tempOldCol != -1)
				{
					this.DataGridTableStyle.DataGrid.Invalidate(this.DataGridTableStyle.DataGrid.GetCellBounds(hti.Row, tempOldCol));
				}
				// mouseOverColumn is stored even for other columns so the next move can tell when
				// the mouse leaves this one.
				mouseOverColumn = hti.Column;
			}
		}

		/// <summary>
		/// 	Clears mouse over button information when the mouse leaves the control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dataGrid_MouseLeave(object sender, EventArgs e)
		{
			if (mouseOverRow != -1 && mouseOverColumn != -1)
			{
				this.DataGridTableStyle.DataGrid.Invalidate(this.DataGridTableStyle.DataGrid.GetCellBounds(mouseOverRow, mouseOverColumn));
			}
			// mouseOverColumn is kept; only the row is reset, which is enough to stop the hot
			// state in Paint.
			mouseOverRow = -1;
		}
	}
}
