/*
 * Builds and tears down the network transport of one SIP phone line. ReNew first releases any
 * active transport. It then resolves the registrar or outbound proxy, connects through the SIP
 * transport layer, and asks the NAT manager for a public binding. The result is stored in the
 * shared network info and the instance info, together with a Contact address. Remove undoes the
 * NAT binding and the server transport entry, and removes the transport itself for protocols other
 * than UDP. TransportChanged reports a moved local endpoint, and ConnectionError reports that the
 * bound local address disappeared; every public entry point takes Sync.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Net;

namespace Ozeki.VoIP
{
    public class TransportManager : SIPUAManagerBase, ITransportManager
    {
        /// <summary>
        /// Raised by OnNetworkAddressRemoved after the transport bound to the removed address has
        /// been dropped, outside the lock.
        /// </summary>
        public event EventHandler ConnectionError;

        PhoneLineConfiguration _config;
        SIPClientNetworkInfo _networkInfo;

        ISIPTransportLayer _sipTransportLayer;
        INatManager _natManager;
        IServerTransportRemover _transportRemover;

        SIPUACInstanceInfo _uacInstanceInfo;

        public TransportManager(SIPUAManagerBaseArgs args, SIPClientNetworkInfo networkInfo, PhoneLineConfiguration config) : base(args)
        {
            this._config = config;
            this._networkInfo = networkInfo;
            // The writable view of the same InstanceInfo object, used for its setters.
            this._uacInstanceInfo = InstanceInfo as SIPUACInstanceInfo;

            _sipTransportLayer = DependencyContainer.Resolve<ISIPTransportLayer>();
            _natManager = DependencyContainer.Resolve<INatManager>();
            _transportRemover = DependencyContainer.Resolve<IServerTransportRemover>();
        }

        public override void Close()
        {
            Remove();
        }

        public void OnNetworkAddressRemoved(string removedAddress)
        {
            lock (this.Sync)
            {
                if (this.InstanceInfo.Transport == null) return;
                // Compares the textual form of the local IP, so only a line bound to the removed
                // address reacts.
                if (this.InstanceInfo.Transport.LocalEndPoint.Address.ToString() != removedAddress)
                    return;
                Remove();
            }
            var e = ConnectionError;
            if (e != null)
                e(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when a rebuilt transport's local address or port differs from the previous one.
        /// </summary>
        public event EventHandler<TransportInfo> TransportChanged;
        public SIPClientNetworkInfo ReNew()
        {
            lock (this.Sync)
            {
                // The current transport is released first, so its NAT binding and server entry are
                // gone before the new ones are made.
                if (InstanceInfo.IsActive)
                    RemoveLineData();

                // A direct-IP line that needs no registration gets an active transport built
                // straight from the configured local address, port and transport type. There is no
                // connect or NAT step, and null is returned.
                if (!_config.SIPAccount.RegistrationRequired && _config.GetType() == typeof(DirectIPPhoneLineConfig))
                {
                    _uacInstanceInfo.UpdateActiveState(true);
                    // IPAddress.Parse throws if LocalAddress is not a literal IP address.
                    _uacInstanceInfo.SetTransport(new TransportInfo(new IPEndPoint(IPAddress.Parse(_config.LocalAddress), _config.LocalPort), _config.TransportType, null, _config.LocalOutgoingTcpPort));
                    return null;
                }

                return CreateTransport();
            }
        }

        public bool Remove()
        {
            lock (this.Sync)
            {
                return RemoveLineData();
            }
        }

        SIPClientNetworkInfo CreateTransport()
        {
            var account = _config.SIPAccount;

            var remoteEndPoint = SIPAccountRequestLineEx.GetRemoteEndPoint(account, _networkInfo.TransportType);

            // Unlike the other failure paths, which return null, an unresolvable remote endpoint
            // throws VoIPException 10021.
            if (remoteEndPoint == null) 
                throw new VoIPException(10021, "Cannot connect to remote host. Check SIP account domain/outbound proxy settings.");

            // The connect target is the domain host, or the host part of the outbound proxy when
            // one is set. The port always comes from the resolved remote endpoint.
            string remoteAddress = account.DomainServerHost;
            int remotePort = remoteEndPoint.Port;

            if (!String.IsNullOrEmpty(account.OutboundProxy))
            {
                remoteAddress = IPHelper.SplitAddress(account.OutboundProxy).Item1;
            }

            //createAndConnectTransport
            var transportInfo = CreateAndConnectTransport(remoteAddress, remotePort);
            if (transportInfo == null)
                return null; //maybe we have no network

            //setNatConfig
            var natConfig = _natManager.AutoDetectNatSettings(transportInfo.LocalEndPoint.Address, remoteEndPoint.Address, _config.NatConfig);

            // NAT settings are auto-detected from the local and registrar addresses. The public
            // endpoint returned here, if any, is what SetContact advertises.
            var publicEndPoint = _natManager.CreateBinding(transportInfo.LocalEndPoint, natConfig, true); 

            // The old local address and port are captured before the instance info is updated, so
            // the check below can detect a change. With no previous transport the port is 0, so a
            // first connect on any real port raises TransportChanged.
            string localAddr = _config.LocalAddress;
            int localPort = InstanceInfo.Transport != null ? InstanceInfo.Transport.LocalEndPoint.Port : 0;

            //setSIPClientNetworkInfo
            SIPClientNetworkInfo sipAccountNetworkInfo = new SIPClientNetworkInfo(transportInfo, publicEndPoint);
            // The transport must be stored in the instance info before SetContact and AddLineData
            // run, because both read InstanceInfo.Transport.
            _networkInfo.Update(sipAccountNetworkInfo);


            //set
            _uacInstanceInfo.SetTransport(transportInfo);

            //setContact
            SetContact(sipAccountNetworkInfo);

            //addData
            AddLineData();

            if (localAddr != sipAccountNetworkInfo.LocalAddress || localPort != transportInfo.LocalEndPoint.Port)
                OnLocalEndpointChanged(transportInfo);

            return sipAccountNetworkInfo;
        }

        /// <summary>
        /// Returns null, which CreateTransport passes on, when no local address is configured or
        /// the remote host cannot be turned into an endpoint.
        /// </summary>
        TransportInfo CreateAndConnectTransport(string remoteAddress, int remotePort)
        {
            string localAddr = _config.LocalAddress;
            if (localAddr == null) return null;

            IPEndPoint remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort);
            if (remoteEndPoint == null) return null;
            
            return _sipTransportLayer.CreateAndConnectTransport(localAddr, _config.LocalPort, _config.TransportType, remoteEndPoint, remoteAddress);
        }

        void SetContact(SIPClientNetworkInfo networkInfo)
        {
            // The Contact uses the local endpoint unless NAT produced a public one. For example,
            // local port 5062 with a public port 5060 gives a Contact on the public address and
            // port 5060, with a transport parameter taken from the transport type's token.
            string addr = InstanceInfo.Transport.LocalEndPoint.Address.ToString();
            int port = InstanceInfo.Transport.LocalEndPoint.Port;

            if (networkInfo.PublicEndPoint != null)
            {
                addr = networkInfo.PublicEndPoint.Address.ToString();
                port = networkInfo.PublicEndPoint.Port;
            }

            var account = _config.SIPAccount;
            string addrStr = String.Format("{0}:{1}", addr, port);

            var transport = Transport.CreateTransport(networkInfo.TransportType);

            var sipAddress = new SIPAddress(account.DisplayName, account.UserName, addrStr);
            sipAddress.Parameters.Add(new SIPParam("transport", transport.Token));

            _uacInstanceInfo.SetContact(sipAddress);
        }

        void AddLineData()
        {
            // A missing transport marks the line inactive. Otherwise the transport is recorded
            // with the server transport remover under the line's UniqueID, and the line becomes
            // active.
            var transport = InstanceInfo.Transport;
            if (transport == null)
            {
                _uacInstanceInfo.UpdateActiveState(false);
                return;
            }

            _transportRemover.AddRegisterTransportInfo(InstanceInfo.UniqueID, transport);
            _uacInstanceInfo.UpdateActiveState(true);
        }

        /// <summary>
        /// Returns false when there was no transport. The NAT binding and the remover entry are
        /// deleted for every protocol, but UDP transports stay in the transport layer; in every
        /// case the line ends up marked inactive.
        /// </summary>
        bool RemoveLineData()
        {
            var transport = InstanceInfo.Transport;

            if (transport == null)
            {
                _uacInstanceInfo.UpdateActiveState(false);
                return false;
            }

            _natManager.DeleteBinding(transport.LocalEndPoint);
            _transportRemover.RemoveRegisterTransportInfo(InstanceInfo.UniqueID);

            if (transport.Protocol != TransportType.Udp)
                _sipTransportLayer.RemoveTransport(transport);

            _uacInstanceInfo.UpdateActiveState(false);
            return true;
        }

        void OnLocalEndpointChanged(TransportInfo args)
        {
            var e = TransportChanged;
            if (e != null)
            {
                e(this, args);
            }
        }
    }
}
