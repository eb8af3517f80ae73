/*
 * Describes a transport by its local endpoint, optional remote endpoint and protocol, and derives
 * from them the Endpoint values (address string, protocol, port) that the EndpointEx extensions
 * return. Equality and hashing use only those three values, so two instances differing only in
 * LocalOutgoingTcpPort compare equal. TransportTypeEx maps names to and from TransportType with
 * Udp as the fallback, and supplies the reliability flag and default ports.
 */
using System;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// The class that contains all the information of a transport
    /// </summary>
    public class TransportInfo : EventArgs
    {
        /// <summary>
        /// The local IPEndPoint of the transport
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }
        /// <summary>
        /// Settable after construction and not part of Equals or GetHashCode.
        /// </summary>
        public int LocalOutgoingTcpPort { get; set; }

        /// <summary>
        /// The IPEndPoint that the transport is (has been/is supposed to be) connected to
        /// </summary>
        /// <remarks>If null, the transport was used for listening to incoming connections/datagrams.</remarks>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// The protocol of the transport
        /// </summary>
        public TransportType Protocol { get; private set; }

        /// <summary>
        /// Computed once in the constructor from the endpoint and protocol given there.
        /// </summary>
        internal Endpoint Local { get; private set; }

        internal Endpoint Remote { get; private set; }

        public TransportInfo(IPEndPoint localEndPoint, TransportType protocol, IPEndPoint remoteEndPoint, int localOutgoingTcpPort = 0)
        {
            LocalOutgoingTcpPort = localOutgoingTcpPort;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
            Protocol = protocol;
            Local = localEndPoint.ToEndpoint(protocol);
            // A null remote endpoint leaves Remote null through the null-conditional call; a null
            // local endpoint would throw on the line above.
            Remote = remoteEndPoint?.ToEndpoint(protocol);
        }


        public override bool Equals(object? obj)
        {
            if (!(obj is TransportInfo transportInfo))
            {
                return false;
            }

            if (!LocalEndPoint.Equals(transportInfo.LocalEndPoint))
            {
                return false;
            }
            // object.Equals handles null on either side, so two transports with null remotes match
            // here.
            if (!object.Equals(RemoteEndPoint, transportInfo.RemoteEndPoint))
            {
                return false;
            }

            if (!Protocol.Equals(transportInfo.Protocol))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            if (RemoteEndPoint == null)
            {
                // The local hash is scaled by 10 before the others are added; with a null remote
                // only local and protocol contribute. Equal instances share all three inputs, so
                // they get equal hashes.
                return LocalEndPoint.GetHashCode()*10 + Protocol.GetHashCode();
            }
            return LocalEndPoint.GetHashCode()*10 + RemoteEndPoint.GetHashCode() + Protocol.GetHashCode();
        }

        public override string ToString()
        {
            return $"{"Local"}:{LocalEndPoint} ({Protocol}), {"Remote"}:{RemoteEndPoint}";
        }
    }

    public static class EndpointEx
    {
        /// <summary>
        /// Returns Endpoint (Address, Port, Transport)
        /// </summary>
        public static Endpoint LocalToEndpoint(this TransportInfo transportInfo){
            return transportInfo.Local;
        }
        /// <summary>
        /// Returns Endpoint (Address, Port, Transport)
        /// </summary>
        public static Endpoint RemoteToEndpoint(this TransportInfo transportInfo){
            return transportInfo.Remote;
        }
        /// <summary>
        /// Creates an Endpoint object from IPEndPoint
        /// </summary>
        public static Endpoint ToEndpoint(this IPEndPoint ep, TransportType protocol)
        {
            // The Endpoint constructor takes the address string, then protocol, then port.
            return new Endpoint(ep.Address.ToString(), protocol, ep.Port);
        }
    }

    public static class TransportTypeEx
    {
        public static TransportType FromString(string transportTypeString)
        {
            // Null or empty input yields Udp, as does any unrecognized name below.
            if (string.IsNullOrEmpty(transportTypeString))
            {
                return TransportType.Udp;
            }

            // Matching is case-insensitive via ToLower, e.g. TLS becomes tls and maps to Tls.
            switch(transportTypeString.ToLower())
            {
                case "tcp":
                   return TransportType.Tcp;
                case "udp":
                   return TransportType.Udp;
                case "tls":
                   return TransportType.Tls;
                case "stcp":
                   return TransportType.Stcp;                                    
                default:
                    return TransportType.Udp;
        
            }
         }

         public static bool IsReliable(this TransportType transportType)
         {
            // Every type other than Udp counts as reliable, Tcp, Tls and Stcp included.
            return (transportType != TransportType.Udp);
         }

         public static int GetDefaultPort(this TransportType transportType)
         {
            // Tls gets 5061; every other type, Stcp included, gets 5060.
            if (transportType == TransportType.Tls) {
                return 5061;
            }
            else
            {
                return 5060; 
            }
         }

         /// <summary>
         /// The enum's own parameterless ToString instance method takes precedence over this
         /// extension, so value.ToString() does not reach it; it runs only when called as
         /// TransportTypeEx.ToString(value). Its lower-case output maps back to the same type
         /// through FromString, and unlisted values give udp.
         /// </summary>
         public static string ToString(this TransportType transportType)
         {
             switch(transportType)
            {
                case TransportType.Tcp:
                   return "tcp";
                case TransportType.Udp:
                   return "udp";
                case TransportType.Tls:
                   return "tls";
                case TransportType.Stcp:
                   return "stcp";                    
                default:
                    return "udp";

            }
         }
    }
}
