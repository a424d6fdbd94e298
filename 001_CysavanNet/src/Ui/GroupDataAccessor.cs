using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The data of a group row: one read-only field, the grouped column's value shared by the rows
    /// of the group, typed and formatted like the rows' field.
    /// </summary>
    public sealed class GroupDataAccessor : IDataAccessor
    {
        private readonly GroupField _field;

        internal GroupDataAccessor(string groupId, object groupValue, IDataField sample)
        {
            _field = new GroupField(this, groupId, groupValue, sample);
        }

        public string GroupId
        {
            get { return _field.Id; }
        }

        public object GroupValue
        {
            get { return _field.Value; }
        }

        public event EventHandler<FieldChangedEventArgs> FieldChanged;

        public IDataField this[int index]
        {
            get { return index == 0 ? _field : null; }
        }

        public IDataField this[string id]
        {
            get { return id == _field.Id ? _field : null; }
        }

        public int Count
        {
            get { return 1; }
        }

        public object DataObject
        {
            get { return _field.Value; }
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
            get { return false; }
        }

        public IEnumerator<IDataField> GetEnumerator()
        {
            yield return _field;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class GroupField : IDataField
        {
            private readonly GroupDataAccessor _owner;
            private readonly string _id;
            private readonly object _value;
            private readonly Type _fieldType;
            private readonly IFormat _format;
            private readonly string _displayName;

            public GroupField(GroupDataAccessor owner, string id, object value, IDataField sample)
            {
                _owner = owner;
                _id = id;
                _value = value;
                _fieldType = sample != null ? sample.FieldType : (value != null ? value.GetType() : typeof(object));
                _format = sample != null ? sample.Format : null;
                _displayName = sample != null ? sample.DisplayName : id;
            }

            public string Id
            {
                get { return _id; }
            }

            public int Index
            {
                get { return 0; }
            }

            public string DisplayName
            {
                get { return _displayName; }
            }

            public string Description
            {
                get { return _displayName; }
            }

            public IFormat Format
            {
                get { return _format; }
            }

            public bool Browsable
            {
                get { return true; }
            }

            public bool Bindable
            {
                get { return false; }
            }

            public bool Readonly
            {
                get { return true; }
            }

            public UITypeEditor Editor
            {
                get { return null; }
            }

            public Type FieldType
            {
                get { return _fieldType; }
            }

            public IDataAccessor DataAccessor
            {
                get { return _owner; }
            }

            public object Value
            {
                get { return _value; }
                set { throw new NotSupportedException("The value of a group is read-only."); }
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
                EventHandler<FieldChangedEventArgs> handler = _owner.FieldChanged;
                if (handler != null)
                    handler(_owner, new FieldChangedEventArgs(_owner, this));
            }
        }
    }
}
