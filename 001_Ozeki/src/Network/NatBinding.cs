/*
 * Wraps one NAT traversal method for a single local endpoint. The public endpoint is looked up on
 * first request and cached, and keep-alive can be started on top of it; Close shuts the traversal
 * method down. Logging goes to a logger named after the local endpoint.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class NatBinding
    {
        private ITraversalMethod _traversalMethod;
        private bool _keepAlive;
        private object _sync;
        private ILog _logger;

        public IPEndPoint LocalEndPoint { get; private set; }
        public IPEndPoint PublicEndPoint { get; private set; }

        public NatBinding(IPEndPoint localEndPoint, ITraversalMethod method, bool keepAlive)
        {
            LocalEndPoint = localEndPoint;
            _keepAlive = keepAlive;
            _traversalMethod = method;
            _sync = new object();

            _logger = GetLogger(localEndPoint);
            LogManager.LogWithCode(_logger, 40001, method.Type, keepAlive);
        }

        public IPEndPoint GetPublicAddress()
        {
            // The lock makes concurrent first calls share one lookup. A null result is not cached,
            // so the next call asks the traversal method again, and keep-alive starts only after a
            // lookup returns an endpoint.
            lock (_sync)
            {
                if (PublicEndPoint == null)
                {
                    PublicEndPoint = _traversalMethod.GetPublicAddress();
                    if (PublicEndPoint != null && _keepAlive)
                    {
                        _traversalMethod.StartKeepAlive();
                    }
                }
                return PublicEndPoint;
            }
        }

        public void Close()
        {
            _traversalMethod.Close();
            LogManager.LogWithCode(_logger, 40002);
        }

        public static ILog GetLogger(IPEndPoint localEndPoint)
        {
            return LogManager.GetLogger(string.Format("NAT.Binding.{0}", localEndPoint));
        }
    }
}
