/*
 * Stores an IP endpoint as a data-contract-serializable address string and port, so it can be
 * saved and later turned back into an IPEndPoint.
 */
using System.Net;
using System.Runtime.Serialization;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    [DataContract(Name = "EndpointBackupInfo", Namespace = "Ozeki.VoIP")]
    public class EndpointBackupInfo
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int Port { get; set; }

        public EndpointBackupInfo() { }

        public EndpointBackupInfo(IPEndPoint endpoint)
        {
            Address = endpoint.Address.ToString();
            Port = endpoint.Port;
        }

        internal IPEndPoint ToIPEndPoint()
        {
            // Reverses the endpoint constructor by handing the stored address text and port back
            // to the resolver.
            return IPEndPointResolver.CreateIPEndPoint(Address, Port);
        }
    }
}
