// Stand-in for the Android API: Java.Util.Collections.
using System.Collections.Generic;

namespace Java.Util
{
    public static class Collections
    {
        /// <summary>
        /// The remaining elements of the enumeration as a list.
        /// </summary>
        public static IList<Java.Lang.Object> List(IEnumeration e)
        {
            var list = new List<Java.Lang.Object>();
            while (e.HasMoreElements)
                list.Add(e.NextElement());
            return list;
        }
    }
}
