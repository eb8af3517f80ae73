// Stand-in for the Android API: Android.Util.SparseArray, values kept under int keys in key order.
using System.Collections.Generic;

namespace Android.Util
{
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> _values = new SortedList<int, Java.Lang.Object>();

        public void Put(int key, Java.Lang.Object value)
        {
            _values[key] = value;
        }

        public int Size()
        {
            return _values.Count;
        }

        public Java.Lang.Object ValueAt(int index)
        {
            return _values.Values[index];
        }
    }
}
