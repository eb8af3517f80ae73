/*
 * One NAT traversal method: its type, public endpoint, keep-alive and closing.
 */
using System;
using System.Net;

namespace Ozeki.Network
{
    public interface ITraversalMethod
    {
        NatTraversalMethod Type { get; }

        IPEndPoint GetPublicAddress();

        void StartKeepAlive();

        void Close();
    }
}
