using System;

namespace Ozeki
{
    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class OzEventArgs<T> : EventArgs
    {
        public T Item { get; set; }

        public OzEventArgs(T item)
        {
            Item = item;
        }
    }
}
