using System;

namespace Ozeki
{
    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class OzEventArgs<T> : EventArgs
    {
        public T Item { get; }

        public OzEventArgs(T item)
        {
            Item = item;
        }
    }
}
