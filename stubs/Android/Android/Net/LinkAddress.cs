// Stand-in for the Android API: Android.Net.LinkAddress.
using Java.Net;

namespace Android.Net
{
    public class LinkAddress : Java.Lang.Object
    {
        internal LinkAddress(InetAddress address, int prefixLength)
        {
            Address = address;
            PrefixLength = prefixLength;
        }

        public InetAddress Address { get; }

        public int PrefixLength { get; }
    }
}
