/*
 * Exposes the properties of a data object as IDataField entries described by
 * DataObjectTypeDescriptor, and also flattens in the fields of the objects held by its composite
 * properties. It reaches those objects through accessors from DataHelper.SelectAccessor, with this
 * accessor as their parent. A lookup by id or by index tries the object's own properties first and
 * then each non-null composite value in CompositeFields order. Enumeration and Count walk the
 * parent chain and give nothing when an ancestor wraps the same runtime type, which stops endless
 * expansion of self-referencing types. FieldChanged hooks the object's INotifyPropertyChanged and
 * every composite accessor when the first handler is added, and unhooks them all when the last
 * handler is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Cysavan.Net.Formats;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Data
{
	public class CompositeObjectAccessor : IEnumerable<IDataField>, IDataAccessor, IEnumerable
	{
		/// <summary>
		/// Must be non-null for almost every member, because they call _dataObject.GetType(); the
		/// constructors do not check it, and only HierarchicalFields copes with null.
		/// </summary>
		private readonly object _dataObject;
		/// <summary>
		/// The accessor whose composite property led to this one, or null at the root; it is walked
		/// upward to detect that a type is being revisited.
		/// </summary>
		private readonly CompositeObjectAccessor _parentAccessor;
		/// <summary>
		/// Maps each composite property to the accessor currently subscribed for its value. It only
		/// exists while FieldChanged has handlers and is set back to null when the last handler
		/// leaves.
		/// </summary>
		private Dictionary<DataObjectPropertyDescriptor, IDataAccessor> _compositeAccessors;
		/// <summary>
		/// Backing delegate for FieldChanged; null means no handlers, which the add and remove
		/// accessors use to decide when to hook or unhook the data object.
		/// </summary>
		private EventHandler<FieldChangedEventArgs> _internalFieldChanged;

		/// <summary>
		/// Initializes a new instance of CompositeObjectAccessor with the specified parent and data object.
		/// </summary>
		public CompositeObjectAccessor(object dataObject, CompositeObjectAccessor parentAccessor)
		{
			_parentAccessor = parentAccessor;
			_dataObject = dataObject;
		}

		/// <summary>
		/// Root accessor: with no parent, the recursion checks find no ancestor here.
		/// </summary>
		public CompositeObjectAccessor(object dataObject)
		{
			_dataObject = dataObject;
		}

		#region IDataAccessor Members

		/// <summary>
		/// A sequence of <see cref="CompositeObjectAccessor.DataField"/>
		/// </summary>
		public IEnumerator<IDataField> GetEnumerator()
		{
			// Example: a Person whose composite property holds another Person; the child accessor
			// finds its parent wraps a Person too and enumerates nothing, instead of expanding
			// Person fields forever.
			bool isRecursive = false;

			for (CompositeObjectAccessor c = _parentAccessor; c != null; c = c._parentAccessor)
				if (c._dataObject != null && Equals(c._dataObject.GetType(), _dataObject.GetType()))
				{
					isRecursive = true;
					break;
				}

			if (isRecursive)
				return new EmptyEnumerator();

			return new Enumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets a data field given its idenitfier.
		/// </summary>
		/// <param name="id"/>
		/// <returns><see cref="CompositeObjectAccessor.DataField"/></returns>
		public IDataField this[string id]
		{
			get
			{
				DataObjectPropertyDescriptor compositeProperty;
				return GetDataField(id, out compositeProperty);
			}
		}

		/// <summary>
		/// An own property wins; when it is composite it is also handed back through
		/// compositeProperty so OnDataObjectPropertyChanged can re-subscribe to its new value.
		/// Otherwise the first composite value that knows the id supplies the field, and that field
		/// belongs to the nested accessor. A null id returns null without searching.
		/// </summary>
		private IDataField GetDataField(string id, out DataObjectPropertyDescriptor compositeProperty)
		{
			compositeProperty = null;
			IDataField field = null;
			DataObjectTypeDescriptor descriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
			DataObjectPropertyDescriptor prop = id == null ? null : descriptor[id];

			if (prop != null)
			{
				if (prop.IsComposite)
					compositeProperty = prop;
				field = new DataField(this, _dataObject, prop);
			}
			else if (id != null)
			{
				IList<DataObjectPropertyDescriptor> compositeFields = descriptor.CompositeFields;

				// A fresh nested accessor is selected on every call; null values and values with
				// no accessor are skipped.
				foreach (DataObjectPropertyDescriptor descriptorProperty in compositeFields)
				{
					Object obj = descriptorProperty.GetValue(_dataObject);

					if (obj != null)
					{
						IDataAccessor objAccessor = DataHelper.SelectAccessor(obj, this);
						field = objAccessor == null ? null : objAccessor[id];
						if (field != null)
							break;
					}
				}
			}

			return field;
		}

		/// <summary>
		/// Gets a data field given its index in the enumeration.
		/// </summary>
		/// <param name="index"/>
		/// <returns><see cref="CompositeObjectAccessor.DataField"/></returns>
		public IDataField this[int index]
		{
			// Past the own range, the index is shifted into each composite accessor in turn.
			// Example: own Count 3, first composite Count 4, second Count 2; index 8 gives the
			// first 5, and when that yields null, carry becomes -7 and the second is asked for 1.
			get
			{
				IDataField field = null;
				DataObjectTypeDescriptor descriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
				DataObjectPropertyDescriptor prop = descriptor[index];

				if (prop != null)
					field = new DataField(this, _dataObject, prop);
				else
				{
					// The search only moves on when a nested indexer returns null for an index
					// outside its range.
					int carry = -descriptor.Count;
					IList<DataObjectPropertyDescriptor> compositeFields = descriptor.CompositeFields;
					foreach (DataObjectPropertyDescriptor descriptorProperty in compositeFields)
					{
						Object obj = descriptorProperty.GetValue(_dataObject);
						if (obj != null)
						{
							IDataAccessor objAccessor = DataHelper.SelectAccessor(obj, this);
							field = objAccessor == null ? null : objAccessor[carry + index];
							if (field != null)
								break;
							carry -= objAccessor == null ? 0 : objAccessor.Count;
						}
					}
				}
				return field;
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
		public bool SupportsNotifications
		{
			get { return true; }
		}

		public int Count
		{
			get
			{
				// Same ancestor-type check as GetEnumerator, so a revisited type counts as 0 and
				// matches the empty enumeration.
				for (CompositeObjectAccessor c = _parentAccessor; c != null; c = c._parentAccessor)
					if (c._dataObject != null && Equals(c._dataObject.GetType(), _dataObject.GetType()))
						return 0;

				DataObjectTypeDescriptor descriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
				IList<DataObjectPropertyDescriptor> compositeFields = descriptor.CompositeFields;

				// Own properties plus the Count of each non-null composite value's accessor, so
				// nested composites are counted through their own Count.
				int count = descriptor.Count;
				foreach (DataObjectPropertyDescriptor descriptorProperty in compositeFields)
				{
					Object obj = descriptorProperty.GetValue(_dataObject);
					if (obj != null)
					{
						IDataAccessor objAccessor = DataHelper.SelectAccessor(obj, this);
						if (objAccessor != null)
							count += objAccessor.Count;
					}
				}
				return count;
			}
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
				// Returns null rather than an empty list when there are no hierarchical
				// properties, and only looks at the object's own properties, not composite ones.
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
							result.Add(new DataField(this, _dataObject, hProperty));
						}
					}
				}
				return result;
			}
		}

		#region Notification Members

		/// <summary>
		/// Notification event raised when a field on the data object is modified.
		/// </summary>
		/// <remarks>This is provided for if the object supports
		/// <see cref="System.ComponentModel.INotifyPropertyChanged">INotifyPropertyChanged</see>
		/// notifications. Otherwise this event will never fire.
		/// </remarks>
		public event EventHandler<FieldChangedEventArgs> FieldChanged
		{
			add
			{
				// Only the first handler does the wiring; later handlers just join the delegate.
				bool subscribeNew = _internalFieldChanged == null;
				_internalFieldChanged += value;
				if (!subscribeNew)
					return;

				INotifyPropertyChanged notify = _dataObject as INotifyPropertyChanged;
				if (notify != null)
					notify.PropertyChanged += OnDataObjectPropertyChanged;
				DataObjectTypeDescriptor typedescriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(_dataObject.GetType());
				IList<DataObjectPropertyDescriptor> compositeFields = typedescriptor.CompositeFields;
				// The map is created up front when composite properties exist; UpdateSubscription
				// also creates it lazily if needed.
				if (compositeFields.Count > 0 && _compositeAccessors == null)
					_compositeAccessors = new Dictionary<DataObjectPropertyDescriptor, IDataAccessor>();
				foreach (DataObjectPropertyDescriptor descriptorProperty in compositeFields)
				{
					Object obj = descriptorProperty.GetValue(_dataObject);
					// A null value passes a null accessor, which leaves no entry for that
					// property.
					IDataAccessor objAccessor = obj == null ? null : DataHelper.SelectAccessor(obj, this);
					UpdateSubscription(descriptorProperty, objAccessor);
				}
			}

			remove
			{
				// Unhooking only happens once no handler remains, mirroring the first-subscriber
				// wiring in add.
				_internalFieldChanged -= value;
				if (_internalFieldChanged != null)
					return;

				INotifyPropertyChanged notify = _dataObject as INotifyPropertyChanged;
				if (notify != null)
					notify.PropertyChanged -= OnDataObjectPropertyChanged;
				if (_compositeAccessors != null)
				{
					foreach (KeyValuePair<DataObjectPropertyDescriptor, IDataAccessor> accessorPair in _compositeAccessors)
					{
						if (accessorPair.Value != null)
							accessorPair.Value.FieldChanged -= OnCompositeFieldChanged;
					}
				}

				// Dropping the map means the next first subscriber rebuilds every composite
				// subscription from current values.
				_compositeAccessors = null;
			}
		}

		/// <summary>
		/// Keeps at most one subscribed accessor per composite property, swapping it when the
		/// property now holds a different object.
		/// </summary>
		private void UpdateSubscription(DataObjectPropertyDescriptor compositeField, IDataAccessor newAccessor)
		{
			IDataAccessor oldAccessor;
			if (_compositeAccessors != null && _compositeAccessors.TryGetValue(compositeField, out oldAccessor))
			{
				// DataObject is typed object, so this compares references: the same object keeps
				// its existing subscription, and the freshly selected accessor is dropped unused.
				if (oldAccessor != null && newAccessor != null && oldAccessor.DataObject == newAccessor.DataObject)
					return;

				if (oldAccessor != null)
					oldAccessor.FieldChanged -= OnCompositeFieldChanged;

				// Removing before Add means the Add below can never meet a duplicate key; a null
				// newAccessor simply clears the entry.
				_compositeAccessors.Remove(compositeField);
			}

			if (newAccessor != null)
			{
				if (_compositeAccessors == null)
					_compositeAccessors = new Dictionary<DataObjectPropertyDescriptor, IDataAccessor>();

				_compositeAccessors.Add(compositeField, newAccessor);
				newAccessor.FieldChanged += OnCompositeFieldChanged;
			}
		}

		/// <summary>
		/// Re-raises a nested change with this accessor as sender; the field itself still belongs
		/// to the nested accessor.
		/// </summary>
		private void OnCompositeFieldChanged(object sender, FieldChangedEventArgs e)
		{
			FireFieldChanged(e.Field);
		}

		private void FireFieldChanged(IDataField field)
		{
			// The delegate is copied under the lock and invoked outside it, so handlers can add or
			// remove handlers without deadlocking. A null field is allowed and is passed after a
			// composite property gets a new value.
			EventHandler<FieldChangedEventArgs> handler = null;
			lock (this)
				handler = _internalFieldChanged == null ? null : (EventHandler<FieldChangedEventArgs>)_internalFieldChanged.Clone();

			if (handler != null)
				handler(this, new FieldChangedEventArgs(this, field));
		}

		private void OnDataObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			DataObjectPropertyDescriptor selectedCompositeField;
			// Null event args become an empty id; a name that matches nothing gives a null field,
			// which is still reported.
			IDataField field = GetDataField(e == null ? string.Empty : e.PropertyName, out selectedCompositeField);
			// When one of the object's own composite properties changed, its new value is
			// subscribed and a null-field notification goes out before the one for the property
			// itself.
			if (field != null && selectedCompositeField != null)
			{
				object obj = field.Value;
				IDataAccessor objAccessor = obj == null ? null : DataHelper.SelectAccessor(obj, this);
				UpdateSubscription(selectedCompositeField, objAccessor);
				// Notify
				FireFieldChanged(null);
			}
			FireFieldChanged(field);
		}

		#endregion

		#endregion

		/// <summary>
		/// A field bound to one accessor, one object and one property descriptor; all metadata is
		/// read from the descriptor.
		/// </summary>
		private class DataField : IDataField
		{
			private readonly CompositeObjectAccessor _dataAccessor;
			private readonly object _dataObject;
			private readonly DataObjectPropertyDescriptor _objectPropertyDescriptor;

			public DataField(CompositeObjectAccessor dataAccessor, object dataObject, DataObjectPropertyDescriptor objectPropertyDescriptor)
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
				get
				{
					PropertyDescriptor propertyDescriptor = _objectPropertyDescriptor == null ? null : _objectPropertyDescriptor.PropertyDescriptor;
					return propertyDescriptor == null ? null : propertyDescriptor.PropertyType;
				}
			}

			public IDataAccessor DataAccessor
			{
				get { return _dataAccessor; }
			}

			public object Value
			{
				get
				{
					// When the object implements IGetAccelerator and supplies a getter for this
					// field, reads go through it; otherwise the descriptor reads the value. Writes
					// always use the descriptor.
					IGetAccelerator acceleratedObject = _dataObject as IGetAccelerator;
					IGetter getter = acceleratedObject == null ? null : acceleratedObject.GetGetter(this);
					if (getter == null)
						return _objectPropertyDescriptor.GetValue(_dataObject);
					return getter.GetValue();
				}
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

			/// <summary>
			/// Raises FieldChanged on the owning accessor with this field.
			/// </summary>
			public void NotifyUpdate()
			{
				_dataAccessor.FireFieldChanged(this);
			}

			#endregion

			/// <summary>
			/// Two fields are equal when they share accessor and descriptor; the object is not
			/// compared, since an accessor wraps a single object.
			/// </summary>
			public override bool Equals(object obj)
			{
				DataField dataField = obj as DataField;
				return dataField != null && Equals(dataField._dataAccessor, _dataAccessor) && Equals(dataField._objectPropertyDescriptor, _objectPropertyDescriptor);
			}

			public override int GetHashCode()
			{
				return ((_dataAccessor != null ? _dataAccessor.GetHashCode() : 0) * 397) ^ (_objectPropertyDescriptor != null ? _objectPropertyDescriptor.GetHashCode() : 0);
			}
		}

		/// <summary>
		/// Returned for a revisited type: MoveNext is always false and Current is null.
		/// </summary>
		private class EmptyEnumerator : IEnumerator<IDataField>
		{
			#region IEnumerator<IDataField> Members

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				return false;
			}

			public void Reset()
			{
			}

			public IDataField Current
			{
				get { return null; }
			}

			#endregion

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { return Current; }
			}

			#endregion
		}

		/// <summary>
		/// Yields the object's non-composite properties first, then the fields of each composite
		/// value in turn.
		/// </summary>
		private class Enumerator : IEnumerator<IDataField>
		{
			private readonly IEnumerator<DataObjectPropertyDescriptor> _enumerator;
			private readonly CompositeObjectAccessor _owner;
			private IDataAccessor _compositeDataAccessor;
			/// <summary>
			/// Queue of composite properties still to expand, seeded from CompositeFields.
			/// </summary>
			private List<DataObjectPropertyDescriptor> _compositeDescriptors;
			private IEnumerator<IDataField> _compositeEnumerator;
			private IDataField _current;

			public Enumerator(CompositeObjectAccessor owner)
			{
				_owner = owner;
				DataObjectTypeDescriptor typeDescriptor = DataObjectTypeDescriptor.GetDataTypeDescriptor(owner._dataObject.GetType());
				// The list is copied so that removing from the queue leaves the descriptor's list
				// intact.
				if (typeDescriptor.CompositeFields.Count > 0)
					_compositeDescriptors = new List<DataObjectPropertyDescriptor>(typeDescriptor.CompositeFields);
				_enumerator = typeDescriptor.GetEnumerator();
			}

			#region IEnumerator<IDataField> Members

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				_current = null;
				bool moveNext;
				if (_compositeEnumerator == null)
				{
					moveNext = _enumerator.MoveNext();
					while (moveNext)
					{
						DataObjectPropertyDescriptor propertyDescriptor = _enumerator.Current;
						// Composite properties met in the main sequence are not yielded
						// themselves; they are queued for expansion.
						if (propertyDescriptor == null || !propertyDescriptor.IsComposite)
							break;
						if (_compositeDescriptors == null)
							_compositeDescriptors = new List<DataObjectPropertyDescriptor>();
						_compositeDescriptors.Add(propertyDescriptor);
						moveNext = _enumerator.MoveNext();
					}
					// Once own properties run out, expansion takes over, and from then on every
					// call goes to MoveNextComposite.
					if (!moveNext)
						moveNext = MoveNextComposite();
				}
				else
					moveNext = MoveNextComposite();
				return moveNext;
			}

			public void Reset()
			{
				_enumerator.Reset();
			}

			public IDataField Current
			{
				// Built lazily and cached until the next MoveNext; nested fields come from the
				// composite enumerator as they are.
				get { return _current ?? (_current = _compositeEnumerator != null ? _compositeEnumerator.Current : new DataField(_owner, _owner._dataObject, _enumerator.Current)); }
			}

			#endregion

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { return Current; }
			}

			#endregion

			/// <summary>
			/// Advances the current nested enumerator; when that is exhausted, or there is none, it
			/// takes the next queued composite property and tries again through recursion.
			/// </summary>
			private bool MoveNextComposite()
			{
				bool result = false;
				if (_compositeEnumerator != null)
				{
					result = _compositeEnumerator.MoveNext();
					if (result && _compositeEnumerator.Current != null)
					{
						object compositeDataObject = _compositeEnumerator.Current.DataAccessor.DataObject;

						// Nested fields whose object has the owner's type are skipped, which
						// guards against recursion item by item.
						if ((compositeDataObject != null) && Equals(_owner._dataObject.GetType(), compositeDataObject.GetType()))
							result = MoveNextComposite();
					}
				}
				if (!result && _compositeDescriptors != null && _compositeDescriptors.Count > 0)
				{
					DataField compositeField = new DataField(_owner, _owner._dataObject, _compositeDescriptors[0]);
					_compositeDescriptors.RemoveAt(0);

					Object obj = compositeField.Value;
					if (obj != null)
					{
						// A null value or a value without an accessor leaves no new enumerator,
						// and the recursive call moves to the next queued property.
						_compositeDataAccessor = DataHelper.SelectAccessor(obj, _owner);
						if (_compositeDataAccessor != null)
							_compositeEnumerator = _compositeDataAccessor.GetEnumerator();
					}
					result = MoveNextComposite();
				}
				return result;
			}
		}
	}
}
