/*
 * Used when no NAT is in the way: the public address is the local end point itself, and keep-alive
 * and closing do nothing.
 */
using System.Net;

namespace Ozeki.Network
{
    internal class NoNatMethod : ITraversalMethod
    {
        public NatTraversalMethod Type { get { return NatTraversalMethod.None; } }
        private IPEndPoint _localEndPoint;

        public NoNatMethod(IPEndPoint localEndPoint)
        {
            _localEndPoint = localEndPoint;
        }

        public IPEndPoint GetPublicAddress()
        {
            return _localEndPoint;
        }

        public void StartKeepAlive()
        {
        }

        public void Close()
        {
        }
    }
}
