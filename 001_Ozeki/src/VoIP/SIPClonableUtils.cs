using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public static class SIPClonableUtils
    {
        /// <summary>
        /// Clones an IEnumerable containing SIP Clonables. It CLONES the elements of the IEnumerable, not just shallow copy it.
        /// </summary>
        /// <typeparam name="T">The type of the elements of the IEnumerable. It has to be a class and also an ISIPCloneable.</typeparam>
        /// <param name="list">The list of the SIP Clonables to be cloned.</param>
        /// <returns>The new cloned list of ISIPCloneable.</returns>
        public static IEnumerable<T> SIPCloneEnum<T>(this IEnumerable<T> list) where T : class, ISIPCloneable<T>
        {
            // The source is enumerated twice, once to count and once to copy, so it must give the
            // same items each time.
            var newList = new T[list.Count()];
            int i = 0;
            foreach (var val in list)
            {
                // A null element throws.
                newList[i++] = val.SIPClone();
            }
            return newList;
        }

        /// <summary>
        /// Clones a List containing SIP Clonables. It CLONES the elements of the IEnumerable, not just shallow copy it.
        /// </summary>
        /// <typeparam name="T">The type of the elements of the List. It has to be a class and also an ISIPCloneable.</typeparam>
        /// <param name="list">The list of the SIP Clonables to be cloned.</param>
        /// <returns>The new cloned list of ISIPCloneable.</returns>
        public static List<T> SIPCloneEnum<T>(this List<T> list) where T : class, ISIPCloneable<T>
        {
            // Each element is cloned, so the new list shares no elements with the old one.
            var newList = new List<T>(list.Count);
            foreach (var val in list)
            {
                newList.Add(val.SIPClone());
            }
            return newList;
        }
    }
}
