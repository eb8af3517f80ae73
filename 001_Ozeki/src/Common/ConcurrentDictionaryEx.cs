using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// Thread-safe dictionary; the concurrent dictionary of the framework under the library's name.
    /// </summary>
    public class ConcurrentDictionaryEx<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// Removes the key, dropping its value; false if it was not there.
        /// </summary>
        public bool TryRemove(TKey key)
        {
            TValue value;
            return TryRemove(key, out value);
        }
    }
}
