using System;
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// TransportInfo extended methods
    /// </summary>
    public static class EndpointEx
    {
        /// <summary>
        /// Converts a TransportInfo instance's local address to an Endpoint object
        /// </summary>
        /// <param name="transportInfo">Transport information</param>
        /// <returns>Endpoint information (IP address, protocol, port number)</returns>
        public static Endpoint LocalToEndpoint(this TransportInfo transportInfo)
        {
            return transportInfo.Local;
        }

        /// <summary>
        /// Converts a TransportInfo instance's remote address to an Endpoint object
        /// </summary>
        /// <param name="transportInfo">Transport information</param>
        /// <returns>Endpoint information (IP address, protocol, port number)</returns>
        public static Endpoint RemoteToEndpoint(this TransportInfo transportInfo)
        {
            return transportInfo.Remote;
        }

        /// <summary>
        /// Converts an IP endpoint and a transport protocol to an Endpoint object
        /// </summary>
        /// <param name="ep">IP endpoint</param>
        /// <param name="protocol">Transport protocol</param>
        /// <returns>Endpoint information (IP address, protocol, port number)</returns>
        public static Endpoint ToEndpoint(this IPEndPoint ep, TransportType protocol)
        {
            return new Endpoint(ep.Address.ToString(), protocol, ep.Port);
        }
    }

    /// <summary>
    /// Provides information about network transport
    /// </summary>
    public class TransportInfo : EventArgs
    {
        /// <summary>
        /// Local endpoint
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }
        
        /// <summary>
        /// Report on the outgoing port the packet was sent from
        /// </summary>
        public int LocalOutgoingTcpPort { get; set; }

        /// <summary>
        /// Remote endpoint
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// Transport protocol used
        /// </summary>
        public TransportType Protocol { get; private set; }

        /// <summary>
        /// Local endpoint in cross-platform format
        /// </summary>
        internal Endpoint Local { get; private set; }

        /// <summary>
        /// Remote endpoint in cross-platform format
        /// </summary>
        internal Endpoint Remote { get; private set; }

        /// <summary>
        /// Transport information constructor
        /// </summary>
        /// <param name="localEndPoint">Local endpoint</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="remoteEndPoint">Remote endpoint</param>
        public TransportInfo(IPEndPoint localEndPoint, TransportType protocol, IPEndPoint remoteEndPoint, int localOutgoingTcpPort = 0)
        {
            this.LocalOutgoingTcpPort = localOutgoingTcpPort;
            this.LocalEndPoint = localEndPoint;
            this.RemoteEndPoint   = remoteEndPoint;
            this.Protocol         = protocol;
            this.Local            = localEndPoint.ToEndpoint(protocol);
            this.Remote           = remoteEndPoint != null ? remoteEndPoint.ToEndpoint(protocol) : null;
        }

        /// <summary>
        /// Returns true if the object is equals with obj, false if not
        /// </summary>
        /// <param name="obj">Comparable object (right side)</param>
        /// <returns>Returns true if the object is equals with obj, false if not</returns>
        public override bool Equals(object obj)
        {
            TransportInfo ti = obj as TransportInfo;
            if (ti == null)
            {
                return false;
            }

            if (!this.LocalEndPoint.Equals(ti.LocalEndPoint))
            {
                return false;
            }

            if (!object.Equals(this.RemoteEndPoint, ti.RemoteEndPoint))
            {
                return false;
            }

            if (!this.Protocol.Equals(ti.Protocol))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code of this object
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            if (this.RemoteEndPoint == null)
            {
                return this.LocalEndPoint.GetHashCode() * 10 + this.Protocol.GetHashCode();
            }
            return this.LocalEndPoint.GetHashCode() * 10 + this.RemoteEndPoint.GetHashCode() + this.Protocol.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents this object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Local:{0} ({1}), Remote:{2}", this.LocalEndPoint, this.Protocol, this.RemoteEndPoint);
        }
    }
}
