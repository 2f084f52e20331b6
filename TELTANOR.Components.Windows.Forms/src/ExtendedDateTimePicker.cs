using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Extended date time picker.
	/// </summary>
	[
	ToolboxBitmap(typeof(DateTimePicker)),
	DefaultProperty("Value"),
	DefaultEvent("ValueChanged")
	]
	public class ExtendedDateTimePicker : DateTimePicker
	{
		#region private fields

		/// <summary>
		/// Remembered format and custom format, kept apart from the base control so they can be
		/// restored after the blank display used for the unchecked state.
		/// </summary>
		private string customFormat;
		private DateTimePickerFormat format;
		/// <summary>
		/// Last Checked state seen in OnValueChanged, used to notice a toggle made through the
		/// built-in check box.
		/// </summary>
		private bool isChecked = true;
		private bool userHasSetValue;
		
		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedDateTimePicker"/> class.
		/// </summary>
		public ExtendedDateTimePicker()
		{
			// Starts in step with the base control so the first uncheck saves and the first check
			// restores the base defaults.
			this.format = base.Format;
			this.customFormat = base.CustomFormat;
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the value of the date time picker control<see cref="System.DBNull.Value"/> as a <see cref="System.DateTime" /> object.
		/// </summary>
		/// <value>The value of the date time picker control as a <see cref="System.DateTime" /> object.</value>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Bindable(true),
		Browsable(false)
		]
		public object DBValue
		{
			get 
			{
				// Unchecked reads as DBNull, so a bound database column receives a null rather
				// than the last shown date.
				if (this.Checked) 
					return base.Value; 
				else 
					return DBNull.Value; 
			}
			set
			{
				// Any value that is not DBNull must be a DateTime, or the cast throws
				// InvalidCastException; DBValueChanged is raised on every set, even when nothing
				// changes.
				if (Convert.IsDBNull(value) == true)
				{
					this.Checked = false;
				}
				else
				{
					this.Checked = true;
					base.Value = (DateTime)value;
				}
				OnDBValueChanged(EventArgs.Empty);
			}
		}

		private event EventHandler dbValueChanged;

		/// <summary>
		/// Occurs when the inherited <see cref="DBValue"/> property is changed.
		/// </summary>
		public event EventHandler DBValueChanged
		{
			add { this.dbValueChanged += value; }
			remove { this.dbValueChanged -= value; }
		}

		/// <summary>
		/// Raises the <see cref="E:DBValueChanged"/> event:
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
		protected virtual void OnDBValueChanged(EventArgs e)
		{
			if (dbValueChanged != null) 
				dbValueChanged(this, e);
		}

		/// <summary>
		/// Gets or sets the value of the date time picker control as a <see cref="System.Nullable{DateTime}"/> object.
		/// </summary>
		/// <value>The value of the date time picker control as a <see cref="System.Nullable{DateTime}"/> object.</value>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Bindable(true),
		Browsable(false)
		]
		public DateTime? NullableValue
		{
			get
			{
				if (Checked)	
					return base.Value;
				else
					return null;
			}
			set
			{
				// Raises NullableValueChanged only on a real change: null to date, date to null,
				// or one date to another; null to null and equal dates raise nothing.
				DateTime? currentValue = this.NullableValue;
				if (((currentValue == null) != (value == null)) || ((currentValue != null) && (currentValue != value)))
				{
					if (value == null)
					{
						this.Checked = false;
					}
					else
					{
						this.Checked = true;
						base.Value = (DateTime)value;	
					}
					OnNullableValueChanged(EventArgs.Empty);
				}
			} 
		}

		private event EventHandler nullableValueChanged;

		/// <summary>
		/// Occurs when the inherited <see cref="NullableValue"/> property is changed.
		/// </summary>
		public event EventHandler NullableValueChanged
		{
			add { this.nullableValueChanged += value; }
			remove { this.nullableValueChanged -= value; }
		}

		/// <summary>
		/// Raises the <see cref="E:NullableValueChanged"/> event:
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
		protected virtual void OnNullableValueChanged(EventArgs e)
		{
			if (nullableValueChanged != null)
				nullableValueChanged(this, e);
		}

		/// <summary>
		/// Gets or sets the format of the date and time displayed in the control.
		/// </summary>
		/// <value>One of the <see cref="DateTimePickerFormat" /> values. The default is <see cref="DateTimePickerFormat.Long" />.</value>
		/// <exception cref="T:System.ComponentModel.InvalidEnumArgumentException">The assigned value is not one of the <see cref="DateTimePickerFormat" /> values. </exception>
		[
		Category("Appearance"),
		Description("Determines whether dates and times are displayed using standard or custom formatting."),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue(DateTimePickerFormat.Long)
		]
		public new DateTimePickerFormat Format
		{
			get
			{
				return this.format;
			}
			set
			{
				// While unchecked the base shows a blank custom format, so the new format is only
				// stored and applied when the control is checked again.
				if (Checked)
					base.Format = value;
				this.format = value;
			}
		}

		/// <summary>
		/// Gets or sets the custom date/time format string.
		/// </summary>
		/// <returns>The custom date/time format string; otherwise, <see cref="T:System.String.Empty"/> if the <see cref="P:System.Windows.Forms.DateTimePicker.Format"/> property is not set to <see cref="F:System.Windows.Forms.DateTimePickerFormat.Custom"/>. The default is <see cref="F:System.String.Empty"/>.</returns>
		/// <PermissionSet>
		/// 	<IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
		/// 	              version="1"
		/// 	              Unrestricted="true"/>
		/// 	<IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
		/// 	              version="1"
		/// 	              Flags="UnmanagedCode"/>
		/// </PermissionSet>
		[
		Category("Behavior"),
		Description("The custom format string used to format the date and/or time displayed in the control."),
		DefaultValue(null)
		]
		public new string CustomFormat
		{
			get
			{
				return this.customFormat;
			}
			set
			{
				// Same rule as Format: while unchecked the blank display is kept and the string is
				// applied on the next check.
				if (Checked)
					base.CustomFormat = value;
				this.customFormat = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [checked].
		/// </summary>
		/// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
		[
		Category("Behavior"),
		Description("When ShowCheckBox is true, determines if the check box is checked, indicating that the user has selected a value."),
		Bindable(true),
        DefaultValue(true),
        RefreshProperties(RefreshProperties.Repaint),
		]
		public new bool Checked
		{
			get 
			{
				return base.Checked;	
			}
			set 
			{
				// Goes through OnCheckedChanged so the blank display is switched on or off
				// together with the check state.
				base.Checked = value;
				isChecked = base.Checked;
				OnCheckedChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the current value.
		/// </summary>
		/// <value>The current value.</value>
		[
		Category("Behavior"),
		Description("The date/time value assigned to the control."),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public new DateTime Value
		{
			get 
			{
				return base.Value;
			}
			set 
			{
				base.Value = value;
				// Marks the value as set by the user so the designer serializes it; otherwise the
				// value taken at creation time would be written out.
				this.userHasSetValue = true;	
			}
		}

		private bool ShouldSerializeValue()
		{
			return userHasSetValue;
		}

		private void ResetValue()
		{
			// ResetValue goes through the Value setter, which sets the flag, so it has to be
			// cleared afterwards.
			this.Value = DateTime.Now;
			this.userHasSetValue = false;
		}

		#endregion

		#region protected methods

		private event EventHandler checkedChanged;

		/// <summary>
		/// Occurs when [checked changed].
		/// </summary>
		public event EventHandler CheckedChanged
		{
			add { this.checkedChanged += value; }
			remove { this.checkedChanged -= value; }
		}

		/// <summary>
		/// Raises the <see cref="E:CheckedChanged"/> event:
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
		protected virtual void OnCheckedChanged(EventArgs e)
		{
			// Checked restores the saved format; unchecked saves the current one and shows a
			// single space as a custom format, so the field looks empty.
			if (base.Checked) 
			{
				base.Format = this.format;
				base.CustomFormat = this.customFormat;
			} 
			else 
			{
				// The guard stops a second uncheck from saving the blank " " format over the
				// remembered real format.
				if ((base.Format != DateTimePickerFormat.Custom) || (base.CustomFormat != " ")) 
				{
					this.format = base.Format;
					this.customFormat = base.CustomFormat;
					base.Format = DateTimePickerFormat.Custom;
					base.CustomFormat = " ";
				}
			}

			if (checkedChanged != null) 
				checkedChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.DateTimePicker.ValueChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			
			// When the user toggles the built-in check box, only ValueChanged fires; comparing
			// with the last seen state turns that toggle into CheckedChanged.
			if (base.Checked != isChecked) 
			{
				OnCheckedChanged(EventArgs.Empty);
				isChecked = base.Checked;
			}

			// NullableValueChanged is raised on every value change from the control, even when the
			// value was already unchecked and stays null.
			OnNullableValueChanged(e);
		}

		#endregion
	}
}
