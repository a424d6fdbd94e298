/*
 * Exposes one list item as indexed and named fields. Each field is backed by a PropertyDescriptor
 * from the supplied collection, so reading or writing a field's Value goes through that descriptor
 * on the item. The indexers create a new Field on every call; a Field holds only the accessor, its
 * descriptor and its position. While at least one FieldChanged handler is attached, the item's
 * PropertyChanged is hooked once, if the item implements INotifyPropertyChanged. Those changes and
 * a field's NotifyUpdate both surface as FieldChanged carrying the matching field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The fields of an item of a typed list (a DataTable's DataRowView, for one) through the list's
    /// item properties, which its type alone does not describe.
    /// </summary>
    internal sealed class DescriptorAccessor : IDataAccessor
    {
        private readonly object _item;
        /// <summary>
        /// Both indexers search this collection, and its order gives each field its Index.
        /// </summary>
        private readonly PropertyDescriptorCollection _properties;
        /// <summary>
        /// Combined subscribers; null means nobody listens and the item's PropertyChanged is not
        /// hooked.
        /// </summary>
        private EventHandler<FieldChangedEventArgs> _fieldChanged;

        public DescriptorAccessor(object item, PropertyDescriptorCollection properties)
        {
            _item = item;
            _properties = properties;
        }

        public IDataField this[int index]
        {
            // An out-of-range index gives null instead of throwing: with 3 properties, index 3 or
            // -1 gives null.
            get { return index >= 0 && index < _properties.Count ? new Field(this, _properties[index], index) : null; }
        }

        public IDataField this[string id]
        {
            get
            {
                // Find is called with ignoreCase false, so the id must match the property name's
                // case; a null or unknown id gives null.
                PropertyDescriptor property = id != null ? _properties.Find(id, false) : null;
                // The position is looked up so the field's Index agrees with what the integer
                // indexer would use.
                return property != null ? new Field(this, property, _properties.IndexOf(property)) : null;
            }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        public object DataObject
        {
            get { return _item; }
        }

        public IList<IDataField> HierarchicalFields
        {
            get { return null; }
        }

        public bool SupportsIdentifiers
        {
            get { return true; }
        }

        public bool SupportsNotifications
        {
            get { return _item is INotifyPropertyChanged; }
        }

        public event EventHandler<FieldChangedEventArgs> FieldChanged
        {
            add
            {
                // The item is checked before the handler is added, so only the first subscriber
                // hooks PropertyChanged and later ones share that single hook.
                INotifyPropertyChanged notify = _fieldChanged == null ? _item as INotifyPropertyChanged : null;
                _fieldChanged += value;
                if (notify != null)
                    notify.PropertyChanged += OnPropertyChanged;
            }
            remove
            {
                _fieldChanged -= value;
                // The item is checked after removal, so the hook is dropped only when the last
                // subscriber is gone.
                INotifyPropertyChanged notify = _fieldChanged == null ? _item as INotifyPropertyChanged : null;
                if (notify != null)
                    notify.PropertyChanged -= OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name goes through the name indexer, so a null or unknown name is raised
            // with a null field.
            Fire(this[e.PropertyName]);
        }

        private void Fire(IDataField field)
        {
            // The local copy keeps the handler from turning null between the check and the call if
            // another thread unsubscribes.
            EventHandler<FieldChangedEventArgs> handler = _fieldChanged;
            if (handler != null)
                handler(this, new FieldChangedEventArgs(this, field));
        }

        public IEnumerator<IDataField> GetEnumerator()
        {
            // Each step goes through the indexer and so creates a new Field.
            for (int i = 0; i < _properties.Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class Field : IDataField
        {
            private readonly DescriptorAccessor _owner;
            private readonly PropertyDescriptor _property;
            private readonly int _index;

            public Field(DescriptorAccessor owner, PropertyDescriptor property, int index)
            {
                _owner = owner;
                _property = property;
                _index = index;
            }

            public string Id
            {
                get { return _property.Name; }
            }

            public int Index
            {
                get { return _index; }
            }

            public string DisplayName
            {
                get { return _property.DisplayName; }
            }

            public string Description
            {
                get { return _property.Description; }
            }

            public IFormat Format
            {
                // No per-field format, so ConvertibleValueEditor uses the column's format or plain
                // text conversion.
                get { return null; }
            }

            public bool Browsable
            {
                get { return _property.IsBrowsable; }
            }

            public bool Bindable
            {
                get { return true; }
            }

            public bool Readonly
            {
                get { return _property.IsReadOnly; }
            }

            public UITypeEditor Editor
            {
                get { return _property.GetEditor(typeof(UITypeEditor)) as UITypeEditor; }
            }

            public Type FieldType
            {
                get { return _property.PropertyType; }
            }

            public IDataAccessor DataAccessor
            {
                get { return _owner; }
            }

            public object Value
            {
                // Every read and write goes straight to the item through the descriptor; nothing
                // is cached.
                get { return _property.GetValue(_owner._item); }
                set { _property.SetValue(_owner._item, value); }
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
                // Goes through the same Fire path as PropertyChanged, so subscribers hear of
                // updates to items that raise no notifications.
                _owner.Fire(this);
            }
        }
    }
}
