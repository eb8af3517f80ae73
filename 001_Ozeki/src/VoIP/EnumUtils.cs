namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension helpers for sequences: a deep copy through ICloneable and an element-by-element
    /// equality check.
    /// </summary>
    public static class EnumUtils
    {
        public static IEnumerable<T> CloneIEnumerable<T>(this IEnumerable<T> elements) where T : ICloneable
        {
            int i = 0;
            // The sequence is walked twice, once by Count to size the array and once to clone, so
            // it must give the same items both times.
            T[] new_array = new T[elements.Count()];
            foreach (T element in elements)
            {
                new_array[i++] = (T)element.Clone();
            }
            return new_array;
        }

        public static bool StructuralEquality<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            IEnumerator<T> first_enu = first.GetEnumerator();
            IEnumerator<T> second_enu = second.GetEnumerator();
            bool first_moved = first_enu.MoveNext();
            bool second_moved = second_enu.MoveNext();
            // Items are compared in order with Equals; comparison stops at the first mismatch.
            while (first_moved && second_moved)
            {
                if (first_enu.Current == null)
                    return false;

                if (!first_enu.Current.Equals(second_enu.Current))
                    return false;

                first_moved = first_enu.MoveNext();
                second_moved = second_enu.MoveNext();
            }
            // True only if both ran out together, so sequences of different length are unequal,
            // and two empty ones are equal.
            return !first_moved && !second_moved;
        }
    }
}
