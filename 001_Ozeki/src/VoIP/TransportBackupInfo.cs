/*
 * Stores a transport's local and remote endpoints and its protocol, and rebuilds a TransportInfo
 * from them.
 */
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class TransportBackupInfo
    {
        public EndpointBackupInfo LocalEndPoint { get; set; }
        public EndpointBackupInfo RemoteEndPoint { get; set; }
        public TransportType Protocol { get; set; }
        public TransportBackupInfo()
        {

        }

        internal TransportInfo ToTransportInfo()
        {
            // A missing endpoint, or one that cannot be converted to an IPEndPoint, yields null
            // rather than a partial transport. For example, a stored local endpoint with a null
            // remote endpoint gives null.
            if (LocalEndPoint == null)
                return null;
            if (RemoteEndPoint == null)
                return null;
            var localIPEndpoint = LocalEndPoint.ToIPEndPoint();
            if (localIPEndpoint == null)
                return null;
            var remoteIPEndPoint = RemoteEndPoint.ToIPEndPoint();
            if (remoteIPEndPoint == null)
                return null;
            return new TransportInfo(localIPEndpoint, Protocol, remoteIPEndPoint, 0);
        }
    }
}
