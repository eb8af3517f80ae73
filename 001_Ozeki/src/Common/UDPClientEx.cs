/*
 * Makes UdpClient's protected Active flag readable from outside, showing whether the client has
 * connected.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common
{
    internal class UDPClientEx : UdpClient
    {
        public UDPClientEx(IPEndPoint ipe) : base(ipe){}

        public bool IsActive
        {
            get { return Active; }
        }
    }
}
