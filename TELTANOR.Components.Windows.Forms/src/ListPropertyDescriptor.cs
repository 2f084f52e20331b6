/*
 * Wraps a property of a list's type so that data binding can address it through a
 * ListPropertyBinder. Every value operation casts the component to ListPropertyBinder and forwards
 * to the matching descriptor of componentType, applied to the binder's List. Passing any other
 * component throws InvalidCastException.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// A property descriptor that reveals an object masquerading its type.
	/// </summary>
	internal class ListPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor originalPropertyDescriptor;
		private readonly Type componentType;

		internal ListPropertyDescriptor(string name, Attribute[] attributes, Type componentType) 
			: base(name, attributes)
		{
			this.componentType = componentType;
		}

		private PropertyDescriptor OriginalPropertyDescriptor
		{
			get
			{
				// The real descriptor is found once by name, ignoring case, on componentType and
				// cached. If none matches, the null result makes every forwarding member throw.
				if (originalPropertyDescriptor == null)
				{
					PropertyDescriptorCollection originalProperties = TypeDescriptor.GetProperties(componentType);
					originalPropertyDescriptor = originalProperties.Find(Name, true);
				}
				return originalPropertyDescriptor;
			}
		}

		public override bool CanResetValue(object component)
		{
			var binding = (ListPropertyBinder) component;
			IList dataContainer = binding.List;
			// The reset check runs against the wrapped list, not the binder.
			return OriginalPropertyDescriptor.CanResetValue(dataContainer);
		}

		public override Type ComponentType
		{
			get { return componentType; }
		}

		public override object GetValue(object component)
		{
			var binding = (ListPropertyBinder) component;
			IList dataContainer = binding.List;
			// Reads the property value straight from the wrapped list.
			return OriginalPropertyDescriptor.GetValue(dataContainer);
		}

		public override bool IsReadOnly
		{
			get { return OriginalPropertyDescriptor.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get { return OriginalPropertyDescriptor.PropertyType; }
		}

		public override void ResetValue(object component)
		{
			var binding = (ListPropertyBinder) component;
			IList dataContainer = binding.List;
			OriginalPropertyDescriptor.ResetValue(dataContainer);
		}

		public override void SetValue(object component, object value)
		{
			var binding = (ListPropertyBinder) component;
			IList dataContainer = binding.List;
			OriginalPropertyDescriptor.SetValue(dataContainer, value);
		}

		public override bool ShouldSerializeValue(object component)
		{
			var binding = (ListPropertyBinder) component;
			IList dataContainer = binding.List;
			return OriginalPropertyDescriptor.ShouldSerializeValue(dataContainer);
		}

		public override void AddValueChanged(object component, EventHandler handler)
		{
			var binding = (ListPropertyBinder)component;
			IList dataContainer = binding.List;
			// Attaches the handler to the list's property, so change notifications come from the
			// list itself.
			OriginalPropertyDescriptor.AddValueChanged(dataContainer, handler);
		}

		public override void RemoveValueChanged(object component, EventHandler handler)
		{
			var binding = (ListPropertyBinder)component;
			IList dataContainer = binding.List;
			OriginalPropertyDescriptor.RemoveValueChanged(dataContainer, handler);
		}
	}
}
