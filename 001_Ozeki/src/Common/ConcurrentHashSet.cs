using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Common
{
    /// <summary>
    /// Thread-safe set of items, kept as the keys of a concurrent dictionary.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Returns false if the item is already in the set.
        /// </summary>
        public bool TryAdd(T item)
        {
            return _items.TryAdd(item, 0);
        }

        /// <summary>
        /// Returns false if the item was not in the set.
        /// </summary>
        public bool TryRemove(T item)
        {
            byte value;
            return _items.TryRemove(item, out value);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
