/*
 * Presents an IList to data binding under the property set of the list's own runtime type. Each
 * property is rewrapped as a ListPropertyDescriptor, which expects this binder as its component
 * and forwards reads and writes to List. Converter, editor and default property are looked up on
 * the list. Attribute and event queries throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Allows data containers to masquerade as another data container for the purposes of
	/// binding data.
	/// </summary>
	public class ListPropertyBinder : ICustomTypeDescriptor
	{
		#region Fields

		/// <summary>
		/// The data source of the binder.
		/// </summary>
		private readonly IList list;

		/// <summary>
		/// The masqueraded type of the binder.
		/// </summary>
		private Type listType;

		///<summary>
		/// A list of descriptors for properties exposed by the binder.
		///</summary>
		private PropertyDescriptorCollection listPropertyDescriptors;

		#endregion

		#region Constructors

		public ListPropertyBinder(IList list)
		{
			this.list = list;
		}
		#endregion

		#region Properties

		public IList List
		{
			get { return list; }
		}

		private Type ListType
		{
			get
			{
				// The runtime type is read once and cached. A null list makes this first access
				// throw.
				if (listType == null)
				{
					listType = list.GetType();
				}
				return listType;
			}
		}
		#endregion

		#region Custom Type Descriptor Members

		public AttributeCollection GetAttributes()
		{
			throw new NotSupportedException();
		}

		public string GetClassName()
		{
			return ListType.Name;
		}

		public string GetComponentName()
		{
			return ListType.Name;
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(list);
		}

		public EventDescriptor GetDefaultEvent()
		{
			throw new NotSupportedException();
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			// A list with no default property yields null. Otherwise the descriptor is rewrapped
			// with copies of its attributes.
			PropertyDescriptor descriptor = TypeDescriptor.GetDefaultProperty(list);
			if (descriptor == null)
			{
				return null;
			}
			var attributes = new Attribute[descriptor.Attributes.Count];
			descriptor.Attributes.CopyTo(attributes, 0);
			return new ListPropertyDescriptor(descriptor.Name, attributes, ListType);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(list, editorBaseType);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			throw new NotSupportedException();
		}

		public EventDescriptorCollection GetEvents()
		{
			throw new NotSupportedException();
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// Results filtered by attributes are rebuilt on every call, while the parameterless
			// overload caches its result.
			PropertyDescriptorCollection originalProperties = TypeDescriptor.GetProperties(ListType, attributes);
			var descriptors = new ListPropertyDescriptor[originalProperties.Count];
			for (int i = 0; i < originalProperties.Count; i++)
			{
				PropertyDescriptor prop = originalProperties[i];
				var atts = new Attribute[prop.Attributes.Count];
				prop.Attributes.CopyTo(atts, 0);
				descriptors[i] = new ListPropertyDescriptor(prop.Name, atts, prop.ComponentType);
			}
			return new PropertyDescriptorCollection(descriptors);
		}

		public PropertyDescriptorCollection GetProperties()
		{
			// Built on first call and reused, so later changes to the type's registered properties
			// are not seen here.
			if (listPropertyDescriptors == null)
			{
				PropertyDescriptorCollection originalProperties = TypeDescriptor.GetProperties(ListType);
				var descriptors = new ListPropertyDescriptor[originalProperties.Count];
				for (int i = 0; i < originalProperties.Count; i++)
				{
					PropertyDescriptor prop = originalProperties[i];
					var atts = new Attribute[prop.Attributes.Count];
					prop.Attributes.CopyTo(atts, 0);
					descriptors[i] = new ListPropertyDescriptor(prop.Name, atts, prop.ComponentType);
				}
				listPropertyDescriptors = new PropertyDescriptorCollection(descriptors);
			}
			return listPropertyDescriptors;
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return list;
		}
		#endregion
	}
}
