using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// 	ExtendedDataGridTextBoxColumn is the standard tet column except it displays
	/// 	properly on XP themed systems
 	/// </summary>
	public class ExtendedDataGridTextBoxColumn : DataGridTextBoxColumn
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 	Initializes a new instance of the ExtendedDataGridTextBoxColumn class.
		/// </summary>
		public ExtendedDataGridTextBoxColumn ()
		{
			InitializeComponent();
			
			// set the edit control margins for manual painting in paint method
			HandleRef textBoxHandle = new HandleRef (TextBox, TextBox.Handle);
			// Reading TextBox.Handle forces the edit control's window to be created here; the
			// margins keep the edit text in line with the text drawn by PaintText.
			NativeMethods.SendMessage (textBoxHandle, (int) CommonWindowMessages.EM_SETMARGINS, 1, 1);
		}
		
		/// <summary>
		/// Clean up any resources being used.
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

		private void InitializeComponent()
		{
			// 
			// ExtendedDataGridTextBoxColumn
			// 
			this.components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// 	Positions the edit TextBox so it's lined up with the text being drawn.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="bounds"></param>
		/// <param name="readOnly"></param>
		/// <param name="instantText"></param>
		/// <param name="cellIsVisible"></param>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			base.Edit (source, rowNum, bounds, readOnly, instantText, cellIsVisible);
			// Shifting one pixel up and left lines the edit box up with the offset used for
			// painted text.
			TextBox.Location = new Point (TextBox.Location.X - 1, TextBox.Location.Y - 1);
		}

		/// <summary>
		/// 	Paints the cell using Paint (Graphics, Rectangle, CurrencyManager, int, bool)
		/// 	with parameters.
		/// 
		/// 	The overloaded method does not appear to be called by anything. This method just calls
		/// 	it using specified paramters.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
		{
			this.Paint (g, bounds, source, rowNum, false);
		}
		
		/// <summary>
		/// 	Paints the cell.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
		{
			string text = GetText(GetColumnValueAtRow(source, rowNum));
			this.PaintText(g, bounds, text, alignToRight);
		}

		/// <summary>
		/// 	Calls the protected method
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			string text = GetText(GetColumnValueAtRow(source, rowNum));
			this.PaintText (g, bounds, text, backBrush, foreBrush, alignToRight);
		}

		/// <summary>
		/// 	Gets the text to be displayed for an object.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string GetText(object value)
		{
			// DBNull shows NullText; a plain null falls through and shows an empty string unless a
			// converter handles it.
			if (value is DBNull)
				return NullText;

			string retVal;

			// lifted most of this code from the DataGridTextBoxColumn
			if (this.Format != null && this.Format.Length != 0 && value is IFormattable)
			{
				// A format string that the value rejects shows an empty cell instead of throwing
				// during paint.
				try
				{
					retVal = ((IFormattable)value).ToString(this.Format, this.FormatInfo);
				}
				catch
				{
					retVal = String.Empty;
				}

			}
			else
			{
				TypeConverter converter = null;
				if (this.PropertyDescriptor != null && this.PropertyDescriptor.PropertyType != typeof (object))
				{
					converter = TypeDescriptor.GetConverter(PropertyDescriptor.PropertyType);
				}
				// A converter for the bound property type takes precedence over ToString, even for
				// null values.
				if (converter != null && converter.CanConvertTo (typeof (string)))
					return (string)converter.ConvertTo(value, typeof(string));
				if (value == null)
					return String.Empty;

				retVal = value.ToString();
			}
			return retVal;
		}

		/// <summary>
		/// 	Paints the cell when the IsEditing.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bounds"></param>
		/// <param name="text"></param>
		/// <param name="alignToRight"></param>
		private void PaintText (Graphics g, Rectangle bounds, string text, bool alignToRight)
		{
 			SolidBrush bkGround = new SolidBrush(this.DataGridTableStyle.BackColor);
			SolidBrush foreGround = new SolidBrush(this.DataGridTableStyle.ForeColor);
 			PaintText (g, bounds, text, bkGround, foreGround, alignToRight);
			bkGround.Dispose ();
			foreGround.Dispose ();
		}

		/// <summary>
		/// 	Paints the cell using the Paint (Graphics, Rectangle, CurrencyManager, int, Brush, Brush, bool method.
		/// </summary>
		private void PaintText (Graphics g, Rectangle textBounds, string text, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			// offset the text slightly for XP
			RECT rc = new RECT (textBounds.Left +2, textBounds.Top+1, textBounds.Right -2, textBounds.Bottom -2);

			uint flag = (uint)DrawTextFormatFlags.ExternalLeading;
			switch (this.Alignment)
			{
				case HorizontalAlignment.Left:
					flag |= (uint)DrawTextFormatFlags.Left;
					break;
				case HorizontalAlignment.Center:
					flag |= (uint)DrawTextFormatFlags.Centered;
					break;
				case HorizontalAlignment.Right:
					flag |= (uint)DrawTextFormatFlags.Right;
					break;
			}

			if (alignToRight)
			{
				flag |= (uint) DrawTextFormatFlags.RTLReading;
			}
			
			// fill the background
			g.FillRectangle(backBrush, textBounds);

			// now the fun part
			IntPtr HDC = g.GetHdc();
			HandleRef hGraphics = new HandleRef(g, HDC);

			// exclude the area for the row header
			int rowHeaderWidth = this.DataGridTableStyle.RowHeadersVisible ? this.DataGridTableStyle.RowHeaderWidth : 0;
			// A bordered grid shifts cells two pixels right, so the row header area grows by two.
			if (this.DataGridTableStyle.DataGrid.BorderStyle != BorderStyle.None)
			{
				rowHeaderWidth += 2;
			}
			
			// Cells scrolled partly under the row header are clipped so text is not drawn over it.
			if (textBounds.Left < rowHeaderWidth)
			{
				NativeMethods.ExcludeClipRect(
					hGraphics, 
					textBounds.Left, 
					textBounds.Top, 
					rowHeaderWidth, 
					textBounds.Top + textBounds.Height);
			}


			IntPtr hFont = this.DataGridTableStyle.DataGrid.Font.ToHfont();
			HandleRef hFontRef = new HandleRef(this.DataGridTableStyle.DataGrid.Font, hFont);
			IntPtr oldFontPtr = NativeMethods.SelectObject(hGraphics, hFontRef);

			// set the background mode
			NativeMethods.SetBkMode(hGraphics, 1); // TRANSPARENT

			// get the color from the passed in brush.
			Color textColor;
			// this is a cast
			// if this is not the foreBrush if will be null
			SolidBrush textBrush = foreBrush as SolidBrush;
			// Only a SolidBrush carries a single color; other brushes fall back to the grid's
			// ForeColor.
			if (textBrush != null)
				textColor = textBrush.Color;
			else
			{
				// if we can't get it from the brush just use the DataGrid
				textColor = this.DataGridTableStyle.DataGrid.ForeColor;
			}
			
			// set the text color
			COLORREF cr = new COLORREF();
			cr.r = textColor.R;
			cr.g = textColor.G;
			cr.b = textColor.B;
			NativeMethods.SetTextColor(hGraphics, cr);


			// draw the text
            NativeMethods.DrawText(hGraphics, text, text.Length, ref rc, flag);

			// restore the old font
			HandleRef oldFontPtrRef = new HandleRef(this.DataGridTableStyle.DataGrid.Font, oldFontPtr);
			// The old font must be selected back before the new one is deleted, as a selected GDI
			// object cannot be deleted.
			NativeMethods.SelectObject(hGraphics, oldFontPtrRef);
			
			// delete the object
			NativeMethods.DeleteObject(hFontRef);

			g.ReleaseHdc(HDC);
		}
	}
}
