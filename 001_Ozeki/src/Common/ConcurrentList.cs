using System.Collections;
using System.Collections.Generic;

namespace Ozeki.Common
{
    /// <summary>
    /// Thread-safe list. Enumeration runs over a copy taken under the lock, so the list can be
    /// changed while it is enumerated.
    /// </summary>
    public class ConcurrentList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public bool Contains(T item)
        {
            lock (_items)
                return _items.Contains(item);
        }

        /// <summary>
        /// Returns false if the item was not in the list.
        /// </summary>
        public bool TryRemove(T item)
        {
            lock (_items)
                return _items.Remove(item);
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
                return ((IEnumerable<T>)_items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
