using System;
using System.Runtime.InteropServices;

namespace Ozeki.Network
{
    /// <summary>
    /// This is the structure used for all IPv6 sockets. It is source compatible with struct sockaddr_in but uses IPv6 addresses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct sockaddr_in6
    {
        /// <summary>
        /// The layout must match the native struct: 2+2+4+16+4 = 28 bytes.
        /// </summary>
        public ushort sin6_family;   // Address family, AF_INET6 
        public ushort sin6_port;     // Port number, Network Byte Order
        public uint sin6_flowinfo; // IPv6 flow information
        public in6_addr sin6_addr;     // IPv6 address
        public uint sin6_scope_id; // Scope id (new in RFC2553)
    }
}
