/*
 * Event arguments carrying one item of type T, exposed through an Item property that forwards to
 * the base property.
 */
namespace Ozeki.Media
{
    public class VoIPEventArgs<T> : Ozeki.OzEventArgs<T>
    {
        public new T Item
        {
            get { return base.Item; }
            set { base.Item = value; }
        }

        public VoIPEventArgs(T item) : base(item)
        {
        }
    }
}
