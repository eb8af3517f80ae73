// Stand-in for the Android API: Java.Net.Inet4Address.
using System.Net;

namespace Java.Net
{
    public sealed class Inet4Address : InetAddress
    {
        internal Inet4Address(IPAddress address) : base(address)
        {
        }
    }
}
