/*
 * Provides an empty sequence for any element type; every enumerator it hands out reports no
 * elements, so a foreach over it runs zero times.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class NullEnumerable<T> : IEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator()
        {
            return new NullEnumerator<T>();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new NullEnumerator<T>();
        }
    }

    internal class NullEnumerator<T> : IEnumerator<T>
    {
        public T Current { get { return default(T); } }

        public void Dispose()
        {

        }

        object System.Collections.IEnumerator.Current
        {
            get { return null; }
        }

        /// <summary>
        /// Always false, so Current is never meaningfully read and simply returns default(T).
        /// </summary>
        public bool MoveNext()
        {
            return false;
        }

        public void Reset()
        {

        }
    }
}
