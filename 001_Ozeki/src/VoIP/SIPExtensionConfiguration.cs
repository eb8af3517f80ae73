using System;
using Ozeki.Network;
using System.Net;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The class represents the configurations of a SIP client.
    /// </summary>
    public class SIPExtensionConfiguration : ISIPConfiguration
    {
        public string ExtensionID { get; private set; }

        private bool _explicitIdentity;

        /// <summary>
        /// The SIP address of the SIP client.
        /// </summary>
        public SIPAddress Identity { get; set; }

        /// <summary>
        /// The local IP address of the SIP client.
        /// </summary>
        public string LocalAddress { get; set; }

        /// <summary>
        /// Teh local port of the SIP client.
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// The address of the remote host of the SIP client
        /// </summary>
        public string RemoteAddress { get; set; }

        /// <summary>
        /// The port of the remote host of the SIP client.
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// The signalling protocol used by the SIP client. 
        /// </summary>
        public TransportType Protocol { get; set; }
                
        /// <summary>
        /// The class responsible for mapping inbound INVITE request header value.
        /// </summary>
        public InboundCallHeaderMapping InboundCallMapping { get; set; }

        /// <summary>
        /// The class responsible for mapping outbound INVITE request header values.
        /// </summary>
        public IOutboundCallHeaderMapping OutboundCallMapping { get; set; }

        /// <summary>
        /// NAT configuration class instance.
        /// The SIP clients use the NAT configurations to resolve public IP addresses, if the client is behind NAT.
        /// </summary>
        public INatConfiguration NatConfig
        {
            // Without a configurator a fresh NAT configuration is returned on each read, so
            // changes made to it are not kept.
            get 
            {
                if (Configurator == null) return new NatConfiguration();
                return Configurator.NatConfiguration; 
            }
        }

        /// <summary>
        /// Extensions never use an outbound proxy address.
        /// </summary>
        bool ISIPConfiguration.UseOutboundProxyAddress { get { return false; } }

        bool ISIPConfiguration.ExplicitIdentity
        {
            get
            {
                return _explicitIdentity;
            }
        }

        internal IConfigurator Configurator { get; set; }

        /// <summary>
        /// Defaults: port 5060 at both ends over UDP, with empty header mappings and the identity
        /// counted as explicitly set.
        /// </summary>
        public SIPExtensionConfiguration(string extensionID)
        {
            ExtensionID = extensionID;
            LocalPort = 5060;
            RemotePort = 5060;
            Protocol = TransportType.Udp;
            InboundCallMapping = new InboundCallHeaderMapping();
            OutboundCallMapping = new OutboundCallHeaderMapping();
            _explicitIdentity = true;
        }

        /// <summary>
        /// Returns the configuration data of the network layer from the SipConfiguration class.
        /// </summary>
        /// <returns> The method return the TransportInfo representation of the configuration data.</returns>
        public TransportInfo GetTransportInfo()
        {
            // A missing remote address or a local port of 0 means no transport can be built, so
            // null is returned rather than an exception.
            if (String.IsNullOrEmpty(RemoteAddress)) return null;
            if (LocalPort == 0) return null;

            // When no local address is set it is derived from the remote end and stored, so later
            // calls reuse it.
            if (String.IsNullOrEmpty(LocalAddress)) LocalAddress = NetworkAddressHelper.GetLocalAddress(RemoteAddress, RemotePort);
            if (LocalAddress == null) return null;

            IPEndPoint localSIPEndPoint = IPEndPointResolver.CreateIPEndPoint(LocalAddress, LocalPort);
            if (localSIPEndPoint == null) return null;

            IPEndPoint remoteSIPEndPoint = IPEndPointResolver.CreateIPEndPoint(RemoteAddress, RemotePort);
            if (remoteSIPEndPoint == null) return null;

            // Any unresolvable address also yields null, so callers must check for null.
            return new TransportInfo(localSIPEndPoint, Protocol, remoteSIPEndPoint, 0);
        }

        /// <summary>
        /// Builds the identity as ExtensionID at the given host and marks it as not explicitly set.
        /// </summary>
        public void SetDefaultIdentity(string host)
        {
            _explicitIdentity = false;
            Identity = new SIPAddress(ExtensionID, host);
        }
    }
}
