namespace Ozeki.Media
{
    public class VoIPEventArgs<T> : Ozeki.OzEventArgs<T>
    {
        /// <summary>
        /// Hides the base member to expose a settable Item; it starts as the base's item.
        /// </summary>
        public new T Item { get; set; }

        public VoIPEventArgs(T item) : base(item)
        {
            Item = item;
        }
    }
}
