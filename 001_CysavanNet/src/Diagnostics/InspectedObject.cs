using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// A row of the hierarchical inspection of an object: one field of the inspected object, seen as its own
	/// data accessor with the fields "name", "value" (the field's value, editable unless the field is read-only)
	/// and "type" (the type of the value).
	/// </summary>
	public class InspectedObject : IDataAccessor
	{
		private const int NameIndex = 0;
		private const int ValueIndex = 1;
		private const int TypeIndex = 2;
		private static readonly string[] ids = { "name", "value", "type" };

		private readonly IDataField _underlyingField;
		private readonly string _name;
		private readonly IFormat _format;
		private readonly UITypeEditor _editor;
		private readonly IDataField[] _fields;
		private bool _populatedWithChildren;

		/// <param name="field">The inspected field.</param>
		/// <param name="name">The name to show, or null for the field's display name.</param>
		/// <param name="format">The format of the value, or null for the field's own.</param>
		/// <param name="editor">The editor of the value, or null for the field's own.</param>
		public InspectedObject(IDataField field, string name, IFormat format, UITypeEditor editor)
		{
			if (field == null)
				throw new ArgumentNullException("field");
			_underlyingField = field;
			_name = name ?? (string.IsNullOrEmpty(field.DisplayName) ? field.Id : field.DisplayName);
			_format = format ?? field.Format;
			_editor = editor ?? field.Editor;
			_fields = new IDataField[] { new Field(this, NameIndex), new Field(this, ValueIndex), new Field(this, TypeIndex) };
		}

		/// <summary>
		/// Gets the inspected field.
		/// </summary>
		public IDataField UnderlyingField
		{
			get { return _underlyingField; }
		}

		/// <summary>
		/// Gets the value of the inspected field.
		/// </summary>
		public object Value
		{
			get { return _underlyingField.Value; }
		}

		/// <summary>
		/// Gets whether the value is a collection, which expands to its items.
		/// </summary>
		public bool CanExpand
		{
			get
			{
				object value = Value;
				return value is IEnumerable && !(value is string);
			}
		}

		/// <summary>
		/// Gets whether the value can be inspected further: a collection, or an object with fields.
		/// </summary>
		public bool CanNavigate
		{
			get
			{
				object value = Value;
				if (value == null || value is string)
					return false;
				return CanExpand || DataHelper.SelectAccessor(value).Count > 0;
			}
		}

		/// <summary>
		/// Gets or sets whether the rows below this one were made.
		/// </summary>
		public bool PopulatedWithChildren
		{
			get { return _populatedWithChildren; }
			set { _populatedWithChildren = value; }
		}

		#region IDataAccessor Members

		public IDataField this[int index]
		{
			get { return index >= 0 && index < _fields.Length ? _fields[index] : null; }
		}

		public IDataField this[string id]
		{
			get
			{
				int index = Array.IndexOf(ids, id);
				return index >= 0 ? _fields[index] : null;
			}
		}

		public int Count
		{
			get { return _fields.Length; }
		}

		public object DataObject
		{
			get { return this; }
		}

		public IList<IDataField> HierarchicalFields
		{
			get { return null; }
		}

		public bool SupportsIdentifiers
		{
			get { return true; }
		}

		/// <summary>
		/// A value set through this accessor raises <see cref="FieldChanged"/> for "value" and "type".
		/// </summary>
		public bool SupportsNotifications
		{
			get { return true; }
		}

		public event EventHandler<FieldChangedEventArgs> FieldChanged;

		public IEnumerator<IDataField> GetEnumerator()
		{
			return ((IEnumerable<IDataField>)_fields).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		private void FireFieldChanged(IDataField field)
		{
			EventHandler<FieldChangedEventArgs> handler = FieldChanged;
			if (handler != null)
				handler(this, new FieldChangedEventArgs(this, field));
		}

		/// <summary>
		/// A field of the inspection row: the name, the value or the type of the inspected field.
		/// </summary>
		private sealed class Field : IDataField
		{
			private readonly InspectedObject _owner;
			private readonly int _index;

			public Field(InspectedObject owner, int index)
			{
				_owner = owner;
				_index = index;
			}

			public string Id
			{
				get { return ids[_index]; }
			}

			public int Index
			{
				get { return _index; }
			}

			public string DisplayName
			{
				get { return ids[_index]; }
			}

			public string Description
			{
				get { return _owner._underlyingField.Description; }
			}

			public IFormat Format
			{
				get { return _index == ValueIndex ? _owner._format : null; }
			}

			public bool Browsable
			{
				get { return true; }
			}

			public bool Bindable
			{
				get { return _index == ValueIndex && _owner._underlyingField.Bindable; }
			}

			public bool Readonly
			{
				get { return _index != ValueIndex || _owner._underlyingField.Readonly; }
			}

			public UITypeEditor Editor
			{
				get { return _index == ValueIndex ? _owner._editor : null; }
			}

			public Type FieldType
			{
				get { return _index == ValueIndex ? _owner._underlyingField.FieldType : typeof(string); }
			}

			public IDataAccessor DataAccessor
			{
				get { return _owner; }
			}

			public object Value
			{
				get
				{
					switch (_index)
					{
						case NameIndex:
							return _owner._name;
						case ValueIndex:
							return _owner.Value;
						default:
							object value = _owner.Value;
							Type type = value != null ? value.GetType() : _owner._underlyingField.FieldType;
							return type != null ? type.ToString() : string.Empty;
					}
				}
				set
				{
					if (Readonly)
						throw new NotSupportedException("The field '" + Id + "' is read-only.");
					_owner._underlyingField.Value = value;
					NotifyUpdate();
					_owner.FireFieldChanged(_owner._fields[TypeIndex]);
				}
			}

			public bool IsComposite
			{
				get { return false; }
			}

			public bool IsHierarchical
			{
				get { return false; }
			}

			public void NotifyUpdate()
			{
				_owner.FireFieldChanged(this);
			}
		}
	}
}
