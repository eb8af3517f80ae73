using System.Net;
using System.Runtime.Serialization;

namespace Ozeki.Network
{
    /// <summary>
    /// An IP address kept as text, so that it can be stored with a data contract.
    /// </summary>
    [DataContract]
    public class OzIpAddress
    {
        [DataMember]
        public string Address { get; set; }

        public OzIpAddress(IPAddress address)
        {
            Address = address == null ? null : address.ToString();
        }

        public override string ToString()
        {
            return Address;
        }
    }
}
