using Ozeki.Common;
using System.Collections.Concurrent;
using System.Threading;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Container for holding information about how many times an authentication has been tried.
    /// </summary>
    public class AuthRetriesContainer : IContainerChecker
    {
        private ConcurrentDictionary<OzTuple<string, string>, int> _retries;
        private int _maxRetries;

        /// <summary>
        /// Initialize the object.
        /// </summary>
        /// <param name="maxRetries">Maximum authentcation retries.</param>
        public AuthRetriesContainer(int maxRetries)
        {
            // The count is the number of challenges allowed per key; the first one stores this
            // value, and later ones count it down.
            this._maxRetries = maxRetries;
            this._retries = new ConcurrentDictionary<OzTuple<string, string>, int>();
        }

        /// <summary>
        /// If there is already a <paramref name="key"/> in the collection: decrement its retries.
        /// If the value reaches zero remove the key from collection.
        /// Else: add the <paramref name="key"/> with max retries value.
        /// </summary>
        /// <param name="key">AuthRetriesKey</param>
        /// <returns>
        /// True if max retries is or was reached (the element is removed).
        /// False if the element is still valid and now contains new <paramref name="key"/> with max retries value.
        /// </returns>
        internal bool AddOrUpdate(OzTuple<string, string> key)
        {
            bool removed = false;

            this._retries.AddOrUpdate(
                key,
                (k) => { removed = false; return this._maxRetries; },
                (k, r) =>
                {
                    // decrement by one
                    removed = Interlocked.Decrement(ref r) == 0;

                    return r;
                });

            if (removed)
            {
                int val;
                // Remove after the update has been stored, not inside the update delegate.
                this._retries.TryRemove(key, out val);
            }

            return removed;
        }

        internal bool TryRemove(OzTuple<string, string> key, out int value)
        {
            return this._retries.TryRemove(key, out value);
        }

        /// <summary>
        /// Checks if the max retries has been reached.
        /// </summary>
        /// <param name="key">The AuthRetriesKey.</param>
        /// <returns>
        /// False if <paramref name="key"/> has retries remaining, true if it is not in the container or no retries remaining.
        /// </returns>
        public bool MaxRetriesReached(OzTuple<string, string> key)
        {
            int retries;
            if (this._retries.TryGetValue(key, out retries))
            {
                // A stored value of 0 or a missing key counts as exhausted.
                if (retries > 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if <paramref name="key"/> is in the container.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if the key is contained by the container, false otherwise.</returns>
        internal bool ContainsKey(OzTuple<string, string> key)
        {
            return this._retries.ContainsKey(key);
        }

        /// <summary>
        /// Checks if the container has been cleared or not.
        /// </summary>
        public bool IsCleared()
        {
            return this._retries.Count == 0;
        }
    }
}
