using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// Thread-safe dictionary; the concurrent dictionary of the framework under the library's name.
    /// </summary>
    public class ConcurrentDictionaryEx<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
