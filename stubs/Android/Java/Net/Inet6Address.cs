// Stand-in for the Android API: Java.Net.Inet6Address.
using System.Net;

namespace Java.Net
{
    public sealed class Inet6Address : InetAddress
    {
        internal Inet6Address(IPAddress address) : base(address)
        {
        }
    }
}
