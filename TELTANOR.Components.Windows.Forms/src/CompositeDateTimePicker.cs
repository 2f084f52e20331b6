using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// A date picker and a time picker side by side, edited as one nullable date and time.
	/// </summary>
	public class CompositeDateTimePicker : UserControl
	{
		private readonly ExtendedDateTimePicker datePicker = new ExtendedDateTimePicker();
		private readonly DateTimePicker timePicker = new DateTimePicker();
		private bool updating;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeDateTimePicker"/> class.
		/// </summary>
		public CompositeDateTimePicker()
		{
			datePicker.Format = DateTimePickerFormat.Short;
			datePicker.Dock = DockStyle.Fill;
			timePicker.Format = DateTimePickerFormat.Time;
			timePicker.ShowUpDown = true;
			timePicker.Dock = DockStyle.Right;
			timePicker.Width = 90;
			Controls.Add(datePicker);
			Controls.Add(timePicker);
			Height = datePicker.Height;
			datePicker.NullableValueChanged += picker_ValueChanged;
			timePicker.ValueChanged += picker_ValueChanged;
			timePicker.Enabled = false;
		}

		/// <summary>
		/// Gets or sets the date and time, or null when no date is chosen.
		/// </summary>
		[Bindable(true), DefaultValue(null), Category("Data")]
		public DateTime? NullableValue
		{
			get
			{
				DateTime? date = datePicker.NullableValue;
				if (date == null)
					return null;
				return date.Value.Date + timePicker.Value.TimeOfDay;
			}
			set
			{
				updating = true;
				datePicker.NullableValue = value;
				if (value != null)
					timePicker.Value = value.Value;
				timePicker.Enabled = value != null;
				updating = false;
				OnNullableValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when <see cref="NullableValue"/> changes.
		/// </summary>
		public event EventHandler NullableValueChanged;

		protected virtual void OnNullableValueChanged(EventArgs e)
		{
			if (NullableValueChanged != null)
				NullableValueChanged(this, e);
		}

		private void picker_ValueChanged(object sender, EventArgs e)
		{
			if (updating)
				return;
			timePicker.Enabled = datePicker.NullableValue != null;
			OnNullableValueChanged(EventArgs.Empty);
		}
	}
}
