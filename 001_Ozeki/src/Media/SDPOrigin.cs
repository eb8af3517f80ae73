/*
 * Stores the six fields of an SDP origin line and prints them as one o= line ending in CRLF.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// o=&lt;username&gt; &lt;sess-id&gt; &lt;sess-version&gt; &lt;nettype&gt; &lt;addrtype&gt; &lt;unicast-address&gt;
    /// </summary>
    public class SDPOrigin : SDPField
    {
        public string Username { get; private set; }

        public string SessionId { get; private set; }

        public ulong SessionVersion { get; private set; }

        public NetType NetType { get; private set; }

        public AddressType AddressType { get; private set; }

        public string Address { get; private set; }

        public SDPOrigin(string username, string sessionId, ulong sessionVersion, NetType netType, AddressType addressType, string address)
        {
            Username = username;
            SessionId = sessionId;
            SessionVersion = sessionVersion;
            NetType = netType;
            AddressType = addressType;
            Address = address;
        }

        public override string PrintSDPData()
        {
            // The network type always prints as IN, whatever NetType holds, and any AddressType
            // other than IP6 prints as IP4. For example, user "-", id "123" and version 2 give
            // "o=- 123 2 IN IP4 " followed by Address.
            return string.Format("o={0} {1} {2} IN {3} {4}\r\n", Username, SessionId, SessionVersion,
                AddressType == AddressType.IP6 ? "IP6" : "IP4", Address);
        }
    }
}
