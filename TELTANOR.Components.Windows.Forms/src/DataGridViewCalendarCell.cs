using System;
using System.Windows.Forms;
using System.Drawing;

namespace TELTANOR.Components.Windows.Forms {
	/// <summary>
	/// Displays <see cref="DateTimePicker"/> control when cell is in edit state.
	/// </summary>
	public class DataGridViewCalendarCell : DataGridViewTextBoxCell {
		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridViewCalendarCell"/> class and sets 
		/// its <see cref="DataGridViewCellStyle.Format">DataGridViewCellStyle.Format</see>
		/// to "<c>d</c>" so that date is correctly entered.
		/// </summary>
		public DataGridViewCalendarCell() : base() {
			// Use the short date format.
			Style.Format = "d";
		}

		/// <summary>
		/// Initializes the editing control with the current cell value.
		/// </summary>
		/// <param name="rowIndex">Index of cell's row.</param>
		/// <param name="initialFormattedValue"><see cref="DateTime"/> value of cell to be passed to <see 
		/// cref="DataGridViewCalendarEditingControl.Value">DataGridViewCalendarEditingControl.Value</see> property.</param>
		/// <param name="dataGridViewCellStyle">Cell's style to be passed to <see cref="DataGridViewCalendarEditingControl.CalendarTextBox.Font">
		/// DataGridViewCalendarEditingControl.CalendarTextBox.Font</see> property.</param>
		public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle) {
			// Set the value of the editing control to the current cell value.
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			// The cast assumes EditType's control is the active editor. Mono's grid can keep the
			// text box editor of another column; the date is then edited as text.
			DataGridViewCalendarEditingControl ctl = DataGridView.EditingControl as DataGridViewCalendarEditingControl;
			if(ctl == null)
				return;
			// Use the default row value when Value property is null.
			if(Value == null || Value is DBNull)
				ctl.Value = (DateTime) DefaultNewRowValue;
			else
				ctl.Value = (DateTime) Value;
		}

		/// <summary>
		/// Gets a <see cref="Type"/> that represents the type of value this cell holds.
		/// Returns <see cref="DateTime"/> type.
		/// </summary>
		/// <value></value>
		/// <returns>A <see cref="Type"/> that represents the cell value type.
		/// </returns>
		public override Type ValueType {
			get {
				// Return the type of the value that CalendarCell contains.
				return typeof(DateTime);
			}
		}

		/// <summary>
		/// Gets the type of the hosted editing control.
		/// Returns <see cref="DataGridViewCalendarEditingControl"/> type.
		/// </summary>
		/// <value></value>
		/// <returns>A <see cref="Type"/> that represents the editing control type.
		/// </returns>
		public override Type EditType {
			get {
				// Return the type of the editing control that CalendarCell uses.
				return typeof(DataGridViewCalendarEditingControl);
			}
		}

		/// <summary>
		/// Gets the default value for a new row. Returns <see cref="DateTime.Now"/> value.
		/// </summary>
		/// <value></value>
		/// <returns>A <see cref="DateTime"/>.
		/// </returns>
		public override object DefaultNewRowValue {
			get {
				// Use the current date and time as the default value.
				return DateTime.Now;
			}
		}
	}
}
