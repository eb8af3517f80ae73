/*
 * Re-declares Item so it reads and writes straight through to the base OzEventArgs value.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    public class VoIPEventArgs<T> : OzEventArgs<T>
    {
        public new T Item
        {
            get { return base.Item; }
            set { base.Item = value; }
        }

        public VoIPEventArgs(T item) : base(item) { }
    }
}
