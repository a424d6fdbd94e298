using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// The fields of a data object type: its browsable public properties, made once per type and shared.
	/// </summary>
	/// <remarks>
	/// The index, the count and the enumeration cover the plain fields; a composite field is found by id
	/// and in <see cref="CompositeFields"/>, since its accessor shows the fields of its value in its place.
	/// </remarks>
	public sealed class DataObjectTypeDescriptor
	{
		private static readonly Dictionary<Type, DataObjectTypeDescriptor> descriptors = new Dictionary<Type, DataObjectTypeDescriptor>();

		private readonly List<DataObjectPropertyDescriptor> _fields = new List<DataObjectPropertyDescriptor>();
		private readonly Dictionary<string, DataObjectPropertyDescriptor> _fieldsById = new Dictionary<string, DataObjectPropertyDescriptor>();
		private readonly List<DataObjectPropertyDescriptor> _compositeFields = new List<DataObjectPropertyDescriptor>();
		private readonly List<DataObjectPropertyDescriptor> _hierarchicalFields = new List<DataObjectPropertyDescriptor>();

		private DataObjectTypeDescriptor(Type type)
		{
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type, new Attribute[] { BrowsableAttribute.Yes }))
			{
				bool composite = false;
				foreach (Attribute attribute in property.Attributes)
					composite |= attribute is CompositeFieldAttribute;
				DataObjectPropertyDescriptor field = new DataObjectPropertyDescriptor(property, composite ? -1 : _fields.Count);
				if (composite)
					_compositeFields.Add(field);
				else
					_fields.Add(field);
				if (field.IsHierarchical)
					_hierarchicalFields.Add(field);
				if (!_fieldsById.ContainsKey(field.Id))
					_fieldsById.Add(field.Id, field);
			}
		}

		/// <summary>
		/// Gets the descriptor of a type, made on first use.
		/// </summary>
		public static DataObjectTypeDescriptor GetDataTypeDescriptor(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			lock (descriptors)
			{
				DataObjectTypeDescriptor descriptor;
				if (!descriptors.TryGetValue(type, out descriptor))
				{
					descriptor = new DataObjectTypeDescriptor(type);
					descriptors.Add(type, descriptor);
				}
				return descriptor;
			}
		}

		/// <summary>
		/// Gets a plain field by index, or null when the index is out of range.
		/// </summary>
		public DataObjectPropertyDescriptor this[int index]
		{
			get { return index >= 0 && index < _fields.Count ? _fields[index] : null; }
		}

		/// <summary>
		/// Gets a field, plain or composite, by id, or null.
		/// </summary>
		public DataObjectPropertyDescriptor this[string id]
		{
			get
			{
				DataObjectPropertyDescriptor field;
				return id != null && _fieldsById.TryGetValue(id, out field) ? field : null;
			}
		}

		/// <summary>
		/// Gets the number of plain fields.
		/// </summary>
		public int Count
		{
			get { return _fields.Count; }
		}

		public IList<DataObjectPropertyDescriptor> CompositeFields
		{
			get { return _compositeFields.AsReadOnly(); }
		}

		public IList<DataObjectPropertyDescriptor> HierarchicalFields
		{
			get { return _hierarchicalFields.AsReadOnly(); }
		}

		/// <summary>
		/// Enumerates the plain fields in index order.
		/// </summary>
		public IEnumerator<DataObjectPropertyDescriptor> GetEnumerator()
		{
			return _fields.GetEnumerator();
		}
	}
}
