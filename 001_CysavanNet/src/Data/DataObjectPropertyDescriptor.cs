using System;
using System.ComponentModel;
using System.Drawing.Design;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// Describes one public property of a data object type as a field: its id, index, format, editor and flags.
	/// </summary>
	public sealed class DataObjectPropertyDescriptor
	{
		private readonly PropertyDescriptor _propertyDescriptor;
		private readonly int _index;
		private readonly string _id;
		private readonly IFormat _format;
		private readonly bool _bindable;
		private readonly bool _isComposite;
		private readonly bool _isHierarchical;
		private UITypeEditor _editor;
		private bool _editorResolved;

		/// <summary>
		/// Initializes a new instance of <see cref="DataObjectPropertyDescriptor"/>.
		/// </summary>
		/// <param name="propertyDescriptor">The described property.</param>
		/// <param name="index">The index of the field in its type, or -1 for a composite field.</param>
		public DataObjectPropertyDescriptor(PropertyDescriptor propertyDescriptor, int index)
		{
			if (propertyDescriptor == null)
				throw new ArgumentNullException("propertyDescriptor");
			_propertyDescriptor = propertyDescriptor;
			_index = index;

			FieldAttribute field = FindAttribute<FieldAttribute>(propertyDescriptor.Attributes);
			_id = field != null && !string.IsNullOrEmpty(field.Id) ? field.Id : propertyDescriptor.Name;

			FormatBaseAttribute format = FindAttribute<FormatBaseAttribute>(propertyDescriptor.Attributes);
			_format = format == null ? null : format.Format;

			BindableAttribute bindable = FindAttribute<BindableAttribute>(propertyDescriptor.Attributes);
			_bindable = bindable == null || bindable.Bindable;
			_isComposite = FindAttribute<CompositeFieldAttribute>(propertyDescriptor.Attributes) != null;
			_isHierarchical = FindAttribute<HierarchicalFieldAttribute>(propertyDescriptor.Attributes) != null;
		}

		/// <summary>
		/// Gets the field identifier: the id of a <see cref="FieldAttribute"/>, or else the property name.
		/// </summary>
		public string Id
		{
			get { return _id; }
		}

		/// <summary>
		/// Gets the index of the field in its type, or -1 for a composite field.
		/// </summary>
		public int Index
		{
			get { return _index; }
		}

		public string DisplayName
		{
			get { return _propertyDescriptor.DisplayName; }
		}

		public string Description
		{
			get { return _propertyDescriptor.Description; }
		}

		/// <summary>
		/// Gets the format of a <see cref="FormatBaseAttribute"/> on the property, or null.
		/// </summary>
		public IFormat Format
		{
			get { return _format; }
		}

		/// <summary>
		/// Gets the editor named by an <see cref="EditorAttribute"/> on the property, or null.
		/// </summary>
		public UITypeEditor UITypeEditor
		{
			get
			{
				if (!_editorResolved)
				{
					foreach (Attribute attribute in _propertyDescriptor.Attributes)
					{
						EditorAttribute editor = attribute as EditorAttribute;
						if (editor != null && Type.GetType(editor.EditorBaseTypeName) == typeof(UITypeEditor))
						{
							_editor = _propertyDescriptor.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
							break;
						}
					}
					_editorResolved = true;
				}
				return _editor;
			}
		}

		public bool Readonly
		{
			get { return _propertyDescriptor.IsReadOnly; }
		}

		public bool Browsable
		{
			get { return _propertyDescriptor.IsBrowsable; }
		}

		/// <summary>
		/// Gets false only when the property carries [Bindable(false)].
		/// </summary>
		public bool Bindable
		{
			get { return _bindable; }
		}

		/// <summary>
		/// Gets whether the property carries a <see cref="CompositeFieldAttribute"/>.
		/// </summary>
		public bool IsComposite
		{
			get { return _isComposite; }
		}

		/// <summary>
		/// Gets whether the property carries a <see cref="HierarchicalFieldAttribute"/>.
		/// </summary>
		public bool IsHierarchical
		{
			get { return _isHierarchical; }
		}

		public PropertyDescriptor PropertyDescriptor
		{
			get { return _propertyDescriptor; }
		}

		public object GetValue(object dataObject)
		{
			return _propertyDescriptor.GetValue(dataObject);
		}

		public void SetValue(object dataObject, object value)
		{
			_propertyDescriptor.SetValue(dataObject, value);
		}

		private static T FindAttribute<T>(AttributeCollection attributes) where T : Attribute
		{
			foreach (Attribute attribute in attributes)
			{
				T found = attribute as T;
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
