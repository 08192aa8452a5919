// Stand-in for the HexGridStandard hex-grid library (see HexGrid.cs): a dictionary that keeps
// insertion order, so the int indexer walks the values in the same order as All().
using System;
using System.Collections.Generic;

namespace HexGridStandard
{
    public class HexStore<K, V>
    {
        private readonly Dictionary<K, int> _index;
        private readonly List<V> _values;

        public HexStore() : this(0) { }

        public HexStore(int capacity)
        {
            _index = new Dictionary<K, int>(capacity);
            _values = new List<V>(capacity);
        }

        public int Count => _values.Count;
        public bool ContainsKey(K key) => _index.ContainsKey(key);
        public IEnumerable<V> All() => _values;

        public V this[K key]
        {
            get => _values[_index[key]];
            set { if (_index.TryGetValue(key, out var i)) _values[i] = value; else Append(key, value); }
        }

        public V this[int position] => _values[position];

        /// <summary>Adds the value <paramref name="create"/> makes; an existing key is handed to
        /// <paramref name="onExisting"/> instead, when one is given.</summary>
        public V Add(K key, Func<V, V> onExisting, Func<K, V> create)
        {
            if (_index.TryGetValue(key, out var i))
            {
                if (onExisting != null) _values[i] = onExisting(_values[i]);
                return _values[i];
            }
            var value = create(key);
            Append(key, value);
            return value;
        }

        private void Append(K key, V value)
        {
            _index.Add(key, _values.Count);
            _values.Add(value);
        }
    }
}
