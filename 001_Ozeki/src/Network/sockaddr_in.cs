using System.Runtime.InteropServices;

namespace Ozeki.Network
{
    /// <summary>
    /// IPv4 AF_INET sockets
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct sockaddr_in
    {
        /// <summary>
        /// Address family
        /// </summary>
        public ushort sin_family;

        /// <summary>
        /// Port number
        /// </summary>
        public ushort sin_port;

        /// <summary>
        /// IP address
        /// </summary>
        public uint sin_addr;
    }
}
