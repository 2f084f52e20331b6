/*
 * Hosts a DateTimePicker as the editor of a grid cell. The grid assigns the hosting grid and the
 * row, and exchanges the value as short-date text. The grid learns of edits through
 * OnValueChanged, which flags the control as changed and marks the current cell dirty so the grid
 * commits the new date.
 */
using System;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms {
	/// <summary>
	/// The <see cref="DateTimePicker"/> that edits a <see cref="DataGridViewCalendarCell"/>.
	/// </summary>
	public class DataGridViewCalendarEditingControl : DateTimePicker, IDataGridViewEditingControl {
		private DataGridView dataGridView;
		private bool valueChanged;
		private int rowIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridViewCalendarEditingControl"/> class.
		/// </summary>
		public DataGridViewCalendarEditingControl() {
			Format = DateTimePickerFormat.Short;
		}

		public object EditingControlFormattedValue {
			get { return Value.ToShortDateString(); }
			// Values that are not strings are ignored, and text is parsed with the current
			// culture, so text that does not parse makes DateTime.Parse throw a FormatException.
			set {
				string text = value as string;
				if(text != null)
					Value = DateTime.Parse(text);
			}
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) {
			return EditingControlFormattedValue;
		}

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle) {
			Font = dataGridViewCellStyle.Font;
			CalendarForeColor = dataGridViewCellStyle.ForeColor;
			CalendarMonthBackground = dataGridViewCellStyle.BackColor;
		}

		public int EditingControlRowIndex {
			get { return rowIndex; }
			set { rowIndex = value; }
		}

		public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey) {
			// The picker keeps the keys that move between its date parts.
			switch(keyData & Keys.KeyCode) {
				// Masking with KeyCode drops the modifiers, so Shift+Left or Ctrl+End also stay
				// with the picker.
				case Keys.Left:
				case Keys.Up:
				case Keys.Down:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
				case Keys.PageDown:
				case Keys.PageUp:
					return true;
				default:
					// Other keys go to the picker only when the grid does not claim them.
					return !dataGridViewWantsInputKey;
			}
		}

		public void PrepareEditingControlForEdit(bool selectAll) {
		}

		public bool RepositionEditingControlOnValueChange {
			get { return false; }
		}

		public DataGridView EditingControlDataGridView {
			get { return dataGridView; }
			set { dataGridView = value; }
		}

		public bool EditingControlValueChanged {
			get { return valueChanged; }
			set { valueChanged = value; }
		}

		public Cursor EditingPanelCursor {
			get { return base.Cursor; }
		}

		protected override void OnValueChanged(EventArgs eventargs) {
			// Tells the grid that the cell has changed.
			valueChanged = true;
			// Without a hosting grid the value still changes, but no cell is marked dirty.
			if(dataGridView != null)
				dataGridView.NotifyCurrentCellDirty(true);
			base.OnValueChanged(eventargs);
		}
	}
}
