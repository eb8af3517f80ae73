using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A selection of a manager's items, taken when Select was called.
    /// </summary>
    public class OzItemSelector<T>
    {
        readonly List<T> _items;

        public OzItemSelector(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public IEnumerable<T> Query()
        {
            return _items;
        }
    }
}
