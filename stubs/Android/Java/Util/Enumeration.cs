// Stand-in for the Android API: an IEnumeration over a .NET list (what Java methods hand back).
using System.Collections.Generic;

namespace Java.Util
{
    internal sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        readonly IList<Java.Lang.Object> _items;
        int _next;

        public Enumeration(IList<Java.Lang.Object> items)
        {
            _items = items;
        }

        public bool HasMoreElements => _next < _items.Count;

        public Java.Lang.Object NextElement()
        {
            return _items[_next++];
        }
    }
}
