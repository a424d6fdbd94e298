using System.Collections.Generic;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A sparse store of values by row or cell key (KeyBuilder): only what was set is kept.
    /// </summary>
    public class PropertyContainer<T>
    {
        private readonly Dictionary<long, T> _values = new Dictionary<long, T>();

        public PropertyContainer()
        {
        }

        public bool IsEmpty
        {
            get { return _values.Count == 0; }
        }

        public T this[long key]
        {
            get
            {
                T value;
                _values.TryGetValue(key, out value);
                return value;
            }
            set { _values[key] = value; }
        }

        public bool IsSet(long key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(long key)
        {
            return _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
