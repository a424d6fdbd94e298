using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;
using Type = System.Type;

namespace Cysavan.Net.SolutionRepository.TradingApplication.Currencies
{
    public class CurrencyRow : IDataAccessor
    {
        /// <summary>
        /// Maps field ids, which are currency names, back to enum values for lookup by string id.
        /// </summary>
        private static readonly Dictionary<string, CurrencyType> currencyDico;

        static CurrencyRow()
        {
            currencyDico = new Dictionary<string, CurrencyType>();
            foreach (CurrencyType c in Enum.GetValues(typeof(CurrencyType)))
            {
                currencyDico.Add(c.ToString(), c);
            }
        }

        private readonly CurrencyRate _rate;
        private readonly Array currencyList = Enum.GetValues(typeof(CurrencyType));

        public CurrencyRow(CurrencyRate rate)
        {
            _rate = rate;
            // Every rate change on the wrapped CurrencyRate is forwarded as a grid field
            // notification. This is what drives RowUpdated and the flash highlighting.
            rate.RateChanged += (sender, e) =>
            {
                if (FieldChanged != null)
                {
                    FieldChanged(this, new FieldChangedEventArgs(this, new CurrencyRowField(this, e.Currency)));
                }
            };
        }

        #region Implementation of IEnumerable

        public IEnumerator<IDataField> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Implementation of IDataAccessor

        public event EventHandler<FieldChangedEventArgs> FieldChanged;

        /// <summary>
        /// Returns null for an unknown or empty id. Each call builds a new field object, so callers
        /// must not rely on reference identity.
        /// </summary>
        IDataField IDataAccessor.this[string id]
        {
            get
            {
                CurrencyType type;
                if (!string.IsNullOrEmpty(id) && currencyDico.TryGetValue(id, out type))
                {
                    return new CurrencyRowField(this, type);
                }
                return null;
            }
        }

        /// <summary>
        /// Index maps to the enum value at that position, which matches CurrencyRowField.Index only
        /// while the enum values are contiguous from zero.
        /// </summary>
        IDataField IDataAccessor.this[int index]
        {
            get
            {
                if (index >= 0 && index < currencyList.Length)
                {
                    return new CurrencyRowField(this, (CurrencyType) currencyList.GetValue(index));
                }
                return null;
            }
        }

        public bool SupportsIdentifiers
        {
            get { return true; }
        }

        public bool SupportsNotifications
        {
            get { return true; }
        }

        public int Count
        {
            get { return currencyList.Length; }
        }

        public object DataObject
        {
            get { return _rate; }
        }

        public IList<IDataField> HierarchicalFields
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// A lightweight view of one cell of the row, so one field exists per target currency. It
        /// holds no state beyond owner and currency, and its value is always read live from the
        /// rate.
        /// </summary>
        private class CurrencyRowField : IDataField
        {
            private static readonly IFormat _format = new DoubleFormat(2, false, false);

            private readonly CurrencyType _currency;
            private readonly CurrencyRow _owner;

            public CurrencyRowField(CurrencyRow owner, CurrencyType currency)
            {
                _owner = owner;
                _currency = currency;
            }

            public void NotifyUpdate()
            {
                if (this._owner.FieldChanged != null)
                {
                    this._owner.FieldChanged(this._owner,
                        new FieldChangedEventArgs(this._owner, this));
                }
            }

            #region Implementation of IDataField

            /// <summary>
            /// Gets a unique accessor id for the field.
            /// </summary>
            /// <value>A unique id for the field.</value>
            public string Id
            {
                get { return _currency.ToString(); }
            }

            /// <summary>
            /// Gets an index for the field used to retrieve the IDataField through the IDataAccessor interface.
            /// </summary>
            /// <value>An index for the field.</value>
            public int Index
            {
                get { return (int) _currency; }
            }

            /// <summary>
            /// Gets a specific name to display with a field.
            /// </summary>
            /// <value>An string containing a field name.</value>
            public string DisplayName
            {
                get { return string.Format("{0}/{1}", _owner._rate.MainCurrency, _currency); }
            }

            /// <summary>
            /// Gets a specific description to display with a field.
            /// </summary>
            /// <value>A string containing a field description.</value>
            public string Description
            {
                get { return null; }
            }

            /// <summary>
            /// Gets the formatter for the field.
            /// </summary>
            /// <value>An IFormat instance that formats the data this field contains.</value>
            public IFormat Format
            {
                get { return _format; }
            }

            /// <summary>
            /// Gets whether or not the field is visible within clients.
            /// </summary>
            /// <value>true if the field is visible, false otherwise.</value>
            public bool Browsable
            {
                get { return true; }
            }

            /// <summary>
            /// Gets whether or not the value within this field can be modified by clients.
            /// </summary>
            /// <value>true if the value can be modified, false otherwise.</value>
            public bool Bindable
            {
                get { return true; }
            }

            /// <summary>
            /// Gets whether or not the value within this field 
            /// may never be modified by clients directly.
            /// </summary>
            /// <value>true if the value is truly readonly, false otherwise.</value>
            public bool Readonly
            {
                get
                {
                    // Only the diagonal field, a currency against itself, is readonly.
                    if (object.Equals(_owner._rate.MainCurrency,_currency))
                    {
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Gets an editor for the field.
            /// </summary>
            /// <value>An UITypeEditor that can edit the value of the field or null 
            /// if the field can not be edited.</value>
            public UITypeEditor Editor
            {
                get { return null; }
            }

            /// <summary>
            /// Gets the type of the field.
            /// </summary>
            /// <value>The type of the field.</value>
            public Type FieldType
            {
                get { return typeof (double); }
            }

            /// <summary>
            /// Gets the IDataAccessor this field belongs to.
            /// </summary>
            /// <value>An IDataAccessor instance that contains this field.</value>
            public IDataAccessor DataAccessor
            {
                get { return _owner; }
            }

            /// <summary>
            /// Gets the field's value..
            /// </summary>
            /// <value>The field's value.</value>
            public object Value
            {
                get { return _owner._rate[_currency].Rate; }
                set
                {
                    // The cast throws unless the value is a boxed double.
                    _owner._rate[_currency].Rate = (double) value;
                }
            }

            /// <summary>
            /// Gets whether or not the field contains child fields.
            /// </summary>
            /// <value>true if the field is composite, false otherwise.</value>
            public bool IsComposite
            {
                get { return false; }
            }

            /// <summary>
            /// Gets whether or not the field represents a child DataAccessor.
            /// </summary>
            /// <value>true if the field is hierarchical, false otherwise.</value>
            public bool IsHierarchical
            {
                get { return false; }
            }

            #endregion
        }

        /// <summary>
        /// Yields fields in enum order, building a new CurrencyRowField for each Current access.
        /// </summary>
        private class Enumerator : IEnumerator<IDataField>
        {
            private readonly IEnumerator _baseEnumerator;
            private readonly CurrencyRow _owner;

            public Enumerator(CurrencyRow owner)
            {
                _baseEnumerator = Enum.GetValues(typeof(CurrencyType)).GetEnumerator();
                _owner = owner;
            }

            #region Implementation of IDisposable

            public void Dispose()
            {
            }

            #endregion

            #region Implementation of IEnumerator

            public bool MoveNext()
            {
                return _baseEnumerator.MoveNext();
            }

            public void Reset()
            {
                _baseEnumerator.Reset();
            }

            public IDataField Current
            {
                get { return new CurrencyRowField(_owner, (CurrencyType) _baseEnumerator.Current); }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            #endregion
        }
    }
}
