// Stand-in for the Android API: Android.OS.Message.
namespace Android.OS
{
    public sealed class Message : Java.Lang.Object
    {
        Bundle _data;

        public int What { get; set; }

        public Messenger ReplyTo { get; set; }

        /// <summary>
        /// Never null: an empty bundle is made on first read, as on Android.
        /// </summary>
        public Bundle Data
        {
            get { return _data ?? (_data = new Bundle()); }
            set { _data = value; }
        }

        internal Handler Target { get; set; }

        public static Message Obtain(Handler h, int what)
        {
            return new Message { Target = h, What = what };
        }

        public static Message Obtain(Message orig)
        {
            var copy = orig.Parcel();
            copy.Target = orig.Target;
            return copy;
        }

        /// <summary>
        /// What another process receives: the same fields with a copied bundle.
        /// </summary>
        internal Message Parcel()
        {
            return new Message { What = What, ReplyTo = ReplyTo, _data = _data == null ? null : new Bundle(_data) };
        }
    }
}
