using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the direct IP configuration of a phone line.
    /// </summary>
    public class DirectIPPhoneLineConfig : PhoneLineConfiguration
    {
        /// <summary>
        /// Creates a basic direct IP phone line configuration.
        /// </summary>
        /// <param name="localAddress">The local interface address (e.g.: "127.0.0.1", "") that the SIP client will bind to. If you do not specify an address here, or set it to an empty string, the SIP client will try to bind to ALL available network interfaces (0.0.0.0).</param>
        public DirectIPPhoneLineConfig(string localAddress)
            : this(localAddress, 5060)
        {
            
        }

        /// <summary>
        /// Creates the basic configuration of a direct IP phone line.
        /// </summary>
        /// <param name="localAddress">The local interface address (e.g.: "127.0.0.1", "") that the SIP client will bind to. If you do not specify an address here, or set it to an empty string, the SIP client will try to bind to ALL available network interfaces (0.0.0.0).</param>
        /// <param name="localPort">The local port that the SIP client will bind to. Pass in -1, if you don't need to set a specific local port.</param>
        public DirectIPPhoneLineConfig(string localAddress, int localPort)
            : this(localAddress, localPort, null, TransportType.Udp)
        {

        }

        /// <summary>
        /// Creates the configuration of a direct IP phone line.
        /// </summary>
        /// <param name="localAddress">The local interface address (e.g.: "127.0.0.1", "") that the SIP client will bind to. If you do not specify an address here, or set it to an empty string, the SIP client will try to bind to ALL available network interfaces (0.0.0.0).</param>
        /// <param name="localPort">The local port that the SIP client will bind to. Pass in -1, if you don't need to set a specific local port.</param>
        /// <param name="sipIdentity">The sip identity used in the From field of the messages that are sent by this phone line instance.</param>
        /// <param name="transportType">The transport type.</param>
        /// <param name="localOutgoningTcpPort">The local outgoing TCP port to bind outgoing TCP connections and to listen on to receive incoming TCP connections.</param>
        public DirectIPPhoneLineConfig(string localAddress, int localPort, SIPAddress sipIdentity, TransportType transportType, int localOutgoningTcpPort = 0)
        {
            // A localPort of -1 means no fixed port, per the parameter docs; the same value also
            // goes into the account.
            LocalAddress = localAddress;
            LocalPort = localPort;
            LocalOutgoingTcpPort = localOutgoningTcpPort;
            // Without an identity the account gets no user name, and the local address serves as
            // its host.
            if (sipIdentity != null)
            {
                // The identity's user name is used for both of the first two account fields, with
                // empty strings for the next two.
                this.SIPAccount = new SIPAccount(false, sipIdentity.UserName, sipIdentity.UserName, "", "", sipIdentity.Host, localPort);
            }
            else
            {
                this.SIPAccount = new SIPAccount(false, null, null, "", "", localAddress, localPort);
            }
            this.TransportType = transportType;
        }

        /// <summary>
        /// A direct IP line sends straight to the peer, never through an outbound proxy.
        /// </summary>
        protected override bool UseOutboundProxyAddress()
        {
            return false;
        }

        /// <summary>
        /// Clones all the properties of the configuration.
        /// </summary>
        public override PhoneLineConfiguration Clone()
        {
            // LocalOutgoingTcpPort is not copied, so a clone falls back to the constructor default
            // of 0 for it. SIPAccount and the outbound mapping are shared, and only
            // InboundCallMapping is cloned.
            return new DirectIPPhoneLineConfig(LocalAddress)
            {
                SIPAccount = this.SIPAccount,
                LocalPort = LocalPort,
                TransportType = TransportType,
                SRTPMode = SRTPMode,
                ExpirationTime = ExpirationTime,
                RegisterBeforeExpires = RegisterBeforeExpires,
                NatConfig = NatConfig,
                KeepAliveMode = KeepAliveMode,
                KeepAliveInterval = KeepAliveInterval,
                InboundCallMapping = InboundCallMapping.Clone(),
                OutboundCallMapping = OutboundCallMapping
            };
        }
    }

    /// <summary>
    /// Accepts a request for a direct IP line only if it arrived on the same local endpoint the
    /// line is bound to.
    /// </summary>
    public class DirectIPSourceIdentifier : ISourceIdentifier
    {
        public bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info)
        {
            if (info.TransportInfo.LocalEndPoint.Equals(instanceInfo.Transport.LocalEndPoint))
            {
                return true;
            }
            return false;
        }
    }
}
