using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public T Item { get; private set; }

        public GenericEventArgs(T item)
        {
            Item = item;
        }
    }
}
