/*
 * Exposes one property of one data object as an IDataField by pairing the object with its
 * property's DataObjectPropertyDescriptor and the accessor it belongs to. Most members read
 * straight through to the descriptor. Value reads through a getter from an IGetAccelerator when
 * the object offers one, and otherwise through the descriptor's PropertyDescriptor. NotifyUpdate
 * goes through the accessor's FireFieldChanged, so listeners subscribe to the accessor rather than
 * to the field.
 */
using System;
using System.Drawing.Design;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// A field of a data object exposed by a <see cref="DataObjectAccessorBase"/>: one property of one object.
	/// </summary>
	public sealed class DataObjectField : IDataField
	{
		private readonly DataObjectAccessorBase _dataAccessor;
		private readonly object _dataObject;
		/// <summary>
		/// Holds the property's metadata; the only per-object state of the field is _dataObject.
		/// </summary>
		private readonly DataObjectPropertyDescriptor _objectPropertyDescriptor;

		public DataObjectField(DataObjectAccessorBase dataAccessor, object dataObject, DataObjectPropertyDescriptor objectPropertyDescriptor)
		{
			_dataAccessor = dataAccessor;
			_dataObject = dataObject;
			_objectPropertyDescriptor = objectPropertyDescriptor;
		}

		#region IDataField Members

		public string Id
		{
			get { return _objectPropertyDescriptor.Id; }
		}

		public int Index
		{
			get { return _objectPropertyDescriptor.Index; }
		}

		public string DisplayName
		{
			get { return _objectPropertyDescriptor.DisplayName; }
		}

		public string Description
		{
			get { return _objectPropertyDescriptor.Description; }
		}

		public IFormat Format
		{
			get { return _objectPropertyDescriptor.Format; }
		}

		public bool Browsable
		{
			get { return _objectPropertyDescriptor.Browsable; }
		}

		public bool Bindable
		{
			get { return _objectPropertyDescriptor.Bindable; }
		}

		public bool Readonly
		{
			get { return _objectPropertyDescriptor.Readonly; }
		}

		public UITypeEditor Editor
		{
			get { return _objectPropertyDescriptor.UITypeEditor; }
		}

		public Type FieldType
		{
			// This is the declared type of the property, not the runtime type of the current
			// value.
			get { return _objectPropertyDescriptor.PropertyDescriptor.PropertyType; }
		}

		public IDataAccessor DataAccessor
		{
			get { return _dataAccessor; }
		}

		/// <summary>
		/// Gets or sets the property value. Setting it raises no notification of its own: a notifying object raises
		/// its PropertyChanged, otherwise <see cref="NotifyUpdate"/> tells the accessor's listeners.
		/// </summary>
		public object Value
		{
			get
			{
				// The getter is requested on every read. A null getter, or an object that does not
				// implement IGetAccelerator, falls back to the reflection read through the
				// descriptor.
				IGetAccelerator acceleratedObject = _dataObject as IGetAccelerator;
				IGetter getter = acceleratedObject == null ? null : acceleratedObject.GetGetter(this);
				if (getter == null)
					return _objectPropertyDescriptor.GetValue(_dataObject);
				return getter.GetValue();
			}
			// Writes always go through the descriptor; the accelerator only serves reads.
			set { _objectPropertyDescriptor.SetValue(_dataObject, value); }
		}

		public bool IsComposite
		{
			get { return _objectPropertyDescriptor.IsComposite; }
		}

		public bool IsHierarchical
		{
			get { return _objectPropertyDescriptor.IsHierarchical; }
		}

		public void NotifyUpdate()
		{
			// The accessor raises its FieldChanged event with this field as the changed field.
			_dataAccessor.FireFieldChanged(this);
		}

		#endregion

		public override bool Equals(object obj)
		{
			// Equality compares the accessor and the descriptor but not _dataObject, so two fields
			// for the same property of the same accessor are equal.
			DataObjectField dataField = obj as DataObjectField;
			return dataField != null && Equals(dataField._dataAccessor, _dataAccessor) && Equals(dataField._objectPropertyDescriptor, _objectPropertyDescriptor);
		}

		public override int GetHashCode()
		{
			// Hashes the same two members that Equals compares, combined with the multiplier 397,
			// so equal fields get equal hash codes.
			return ((_dataAccessor != null ? _dataAccessor.GetHashCode() : 0) * 397) ^ (_objectPropertyDescriptor != null ? _objectPropertyDescriptor.GetHashCode() : 0);
		}
	}
}
