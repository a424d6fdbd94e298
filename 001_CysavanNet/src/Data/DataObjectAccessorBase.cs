using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cysavan.Net.Data
{
	public class DataObjectAccessorBase : IEnumerable<IDataField>, IDataAccessor, IEnumerable
	{
		private readonly object _dataObject;

		/// <summary>
		/// Initializes a new instance of <see cref="DataObjectAccessorBase"/>.
		/// </summary>
		/// <param name="dataObject"><see cref="DataObjectAccessor.DataObject"/></param>
		public DataObjectAccessorBase(object dataObject)
		{
			if (dataObject == null)
				throw new ArgumentNullException("dataObject");
			_dataObject = dataObject;
			DataObjectTypeDescriptor.GetDataTypeDescriptor(dataObject.GetType());
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDataAccessor Members

		/// <summary>
		/// A sequence of <see cref="DataObjectField"/>
		/// </summary>
		public IEnumerator<IDataField> GetEnumerator()
		{
			return new DataEnumerator(this);
		}


		/// <summary>
		/// Gets a data field given its indentifier.
		/// </summary>
		/// <param name="id"/>
		/// <returns><see cref="DataObjectField"/></returns>
		public IDataField this[string id]
		{
			get
			{
				DataObjectTypeDescriptor typeDescriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
				DataObjectPropertyDescriptor prop = id == null ? null : typeDescriptor[id];

				return prop == null ? null : new DataObjectField(this, _dataObject, prop);
			}
		}

		/// <summary>
		/// Gets a data field given its index in the enumeration.
		/// </summary>
		/// <param name="index"/>
		/// <returns><see cref="DataObjectField"/></returns>
		public IDataField this[int index]
		{
			get
			{
				DataObjectTypeDescriptor typeDescriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
				DataObjectPropertyDescriptor prop = typeDescriptor[index];

				return prop == null ? null : new DataObjectField(this, _dataObject, prop);
			}
		}

		/// <summary>
		/// Indicates if the data object supports identifiers.
		/// </summary>
		public bool SupportsIdentifiers
		{
			get { return true; }
		}

		/// <summary>
		/// Indicates if the data object supports <see cref="System.ComponentModel.INotifyPropertyChanged">INotifyPropertyChanged</see>
		/// notifications.
		/// </summary>
		public virtual bool SupportsNotifications
		{
			get { return false; }
		}

		public int Count
		{
			get { return DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType()).Count; }
		}

		/// <summary>
		/// Defines the object on which the data aware interface (<see cref="IDataAccessor"/>) is implemented.
		/// </summary>
		public object DataObject
		{
			get { return _dataObject; }
		}

		/// <summary>
		/// Gets the list of the objects fields that have the property <see cref="IDataField.IsHierarchical">IsHierarchical</see> set
		/// to True.
		/// </summary>
		/// <value>List of hierarchical <see cref="IDataField"/> or null.</value>
		public IList<IDataField> HierarchicalFields
		{
			get
			{
				IList<IDataField> result = null;
				DataObjectTypeDescriptor descriptor = _dataObject == null ? null : DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());

				if (descriptor != null)
				{
					IList<DataObjectPropertyDescriptor> hProperties = descriptor.HierarchicalFields;
					if ((hProperties != null) && (hProperties.Count > 0))
					{
						result = new List<IDataField>();
						foreach (DataObjectPropertyDescriptor hProperty in hProperties)
						{
							result.Add(new DataObjectField(this, _dataObject, hProperty));
						}
					}
				}
				return result;
			}
		}

		#region Notification Members

		public virtual event EventHandler<FieldChangedEventArgs> FieldChanged
		{
			add { }
			remove { }
		}

		internal virtual void FireFieldChanged(IDataField field)
		{
		}

		#endregion

		#endregion

		private sealed class DataEnumerator : IEnumerator<IDataField>
		{
			private readonly DataObjectAccessorBase _dataAccessor;
			private readonly IEnumerator<DataObjectPropertyDescriptor> _enumerator;
			private IDataField _current;

			public DataEnumerator(DataObjectAccessorBase dataAccessor)
			{
				_dataAccessor = dataAccessor;
				_enumerator = DataObjectTypeDescriptor.GetDataTypeDescriptor(dataAccessor._dataObject.GetType()).GetEnumerator();
			}

			#region IEnumerator<IDataField> Members

			public void Dispose()
			{
				_current = null;
				_enumerator.Dispose();
			}

			public bool MoveNext()
			{
				_current = null;
				return _enumerator.MoveNext();
			}

			public void Reset()
			{
				_current = null;
				_enumerator.Reset();
			}

			public IDataField Current
			{
				get { return _current ?? (_current = new DataObjectField(_dataAccessor, _dataAccessor._dataObject, _enumerator.Current)); }
			}

			#endregion

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { return Current; }
			}

			#endregion
		}
	}
}
