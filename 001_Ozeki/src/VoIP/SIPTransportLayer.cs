/*
 * Keeps the transports of a SIP stack: it opens listening ports, creates client and server
 * transports, and registers each one in a transport container keyed by TransportInfo, with its own
 * depacketizer. Incoming bytes are decoded as UTF-8 and run through the SDP and SIP manipulators.
 * They are then split into SIP messages by that transport's depacketizer, validated, given a Via
 * received parameter when needed, and passed to ItsUpperLayer. Outgoing messages enter through
 * TransmitMessage: requests go on the message's own transport, and responses are routed by their
 * first Via header. UDP always uses shared factories and the other protocols use exclusive ones,
 * and a single static lock guards selector lookups, transport creation and removal, and port
 * scanning.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Transport layer of SIPstack
    /// </summary>
    public class SIPTransportLayer : ISIPTransportLayer, ISIPProtocolLayer
    {
        /// <summary>
        /// Maps a TransportInfo to its live ITransport for every send path. It also receives the
        /// pairs that tie a wildcard-bound transport to its concrete-address TransportInfo.
        /// </summary>
        private ISIPTransportSelector _transportSelector;
        
        private ITransportFactoryContainer _transportFactoryContainer;
        /// <summary>
        /// Registry of live transports keyed by TransportInfo. A transport counts as known only
        /// while it is in here, and RemoveTransport and CloseTransports take it out.
        /// </summary>
        private ISIPTransportContainer _transportContainer;
        /// <summary>
        /// Checked on every parsed incoming message; a message that fails is logged with code 30011
        /// and dropped before it reaches the upper layer.
        /// </summary>
        private ISIPMessageValidator _messageValidator;

        /// <summary>
        /// Records which ports are listened on per local address and protocol. ListenPort uses it
        /// to refuse duplicates, and the unsubscribe and removal paths keep it in step with the
        /// factories.
        /// </summary>
        private ListenPortContainer _listenPorts;
        /// <summary>
        /// Holds one depacketizer per TransportInfo, so stream data that arrives in pieces is put
        /// back together per connection. It must gain an entry whenever a transport is registered,
        /// or incoming packets for that transport cannot be parsed.
        /// </summary>
        private SIPDepacketizerContainer _depacketizerContainer;

        /// <summary>
        /// Runs ParseSDP on each received message before it is validated and handed upward.
        /// </summary>
        private SIPMessageSDPParser _sdpParser;

        /// <summary>
        /// Advanced in step with the port scan in the automatic ListenPort; it is only read in that
        /// method's error message.
        /// </summary>
        private int _lastUsedPort;

        private ISIPParser _sipParser;

        private ILog _logger;

        /// <summary>
        /// Starts as a null manipulator and is replaced only through SetSDPMessageManipulator. It
        /// changes message bodies in both directions.
        /// </summary>
        private ISDPMessageManipulator _sdpMessageManipulator;
        /// <summary>
        /// Starts as a null manipulator and is replaced only through SetSIPMessageManipulator. It
        /// can add headers and rewrite whole message strings in both directions.
        /// </summary>
        private ISIPMessageManipulator _messageManipulator;

        public TransportInfo CreateAndConnectTransport(string localAddress, TransportType protocol,
                                                       IPEndPoint remoteEP, string domain)
        {
            // Local port 0 asks CreateClientTransport to let the factory pick the local port.
            return CreateAndConnectTransport(localAddress, 0, protocol, remoteEP, domain);
        }

        public TransportInfo CreateAndConnectTransport(string localAddress, int localPort, TransportType protocol,
                                                       IPEndPoint remoteEP, string domain)
        {
            // Either returns an already registered transport for the same local endpoint, protocol
            // and remote endpoint, or creates and registers a new one.
            var transportInfo = CreateClientTransport(localAddress, localPort, protocol, remoteEP);

            if (transportInfo == null)
            {
                return null;
            }

            // Connects to the domain string, not to remoteEP's address, so the transport itself
            // resolves the name; only the port is taken from remoteEP.
            if (!ConnectTransport(transportInfo, domain, remoteEP.Port))
            {
                // A transport that fails to connect is unregistered again, so a failed call leaves
                // no entry in the container, the factory or the depacketizer set.
                RemoveTransport(transportInfo);
                return null;
            }

            return transportInfo;
        }

        private void createTransportSelector(DependencyContainer container)
        {
            // The selector is resolved once at construction; GetTransport returns null while it is
            // absent.
            _transportSelector = container.Resolve<ISIPTransportSelector>();
        }

        protected ITransport GetTransport(SIPMessage msg)
        {
            return GetTransport(msg.TransportInfo);
        }

        protected ITransport GetTransport(TransportInfo info)
        {
            // Checked once without the lock to skip locking when no selector exists, and once more
            // under the lock before it is used.
            if (_transportSelector == null)
            {
                return null;
            }

            // The lock is static, so selector lookups are serialised across every instance of this
            // class.
            lock (_lockObj)
            {
                if (_transportSelector == null)
                {
                    return null;
                }

                return _transportSelector.GetTransport(info);
            }
        }

        /// <summary>
        /// Creates a new instance of SIPTransportLayer
        /// </summary>
        public SIPTransportLayer(DependencyContainer container)
        {
            // Null-object defaults let the send and receive paths call the manipulators with no
            // null checks. The setters below ignore null, so these defaults are never replaced by
            // null.
            _messageManipulator = new NullSIPMessageManipulator();
            _sdpMessageManipulator = new NullSDPMessageManipulator();

            // Every collaborator comes from the container, so instances built on one container
            // share the same transport, port and depacketizer registries.
            _sipParser = container.Resolve<ISIPParser>();
            _sdpParser = container.Resolve<SIPMessageSDPParser>();

            _transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            _listenPorts = container.Resolve<ListenPortContainer>();
            
            _depacketizerContainer = container.Resolve<SIPDepacketizerContainer>();
            _messageValidator = container.Resolve<ISIPMessageValidator>();
            _transportContainer = container.Resolve<ISIPTransportContainer>();
            createTransportSelector(container);

            _logger = LogManager.GetLogger("SIP.TransportLayer");
        }


        /// <summary>
        /// Runs when a registered transport reports it closed. Listeners hear about it first, and
        /// the transport is then unregistered under the TransportInfo rebuilt from its own
        /// addresses.
        /// </summary>
        private void Transport_Closed(object sender, EventArgs e)
        {
            // The event is built from the transport's own addresses and raised before any cleanup,
            // so listeners can still look up the transport's registration.
            var transport = sender as ITransport;

            var eventArgs = new TransportClosedEventArgs
                                {
                                    LocalAddress = transport.LocalAddress,
                                    LocalPort = transport.LocalPort,
                                    RemoteAddress = transport.RemoteAddress,
                                    RemotePort = transport.RemotePort,
                                    Protocol = transport.Protocol
                                };
            OnTransportClosed(eventArgs);

            var msgLocalIP = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
            var msgRemoteIP = IPEndPointResolver.CreateIPEndPoint(transport.RemoteAddress, transport.RemotePort);

            // With no resolvable remote endpoint no key can be built, so the transport stays
            // registered and only the event has been raised.
            if (msgRemoteIP == null)
            {
                return;
            }

            var transportInfo = new TransportInfo(msgLocalIP, transport.Protocol, msgRemoteIP);

            RemoveTransport(transportInfo);
        }

        /// <summary>
        /// Reverses a registration: it detaches both event handlers, releases the transport from
        /// its factory, drops the listen-port record for its local address, port and protocol, and
        /// discards its depacketizer. It returns false and only logs when the container has no
        /// transport under transportInfo.
        /// </summary>
        public bool RemoveTransport(TransportInfo transportInfo)
        {
            lock (_lockObj)
            {
                ITransport transport;
                // The container lookup runs under the same static lock as creation, so a transport
                // cannot be removed while it is being added.
                if (_transportContainer.RemoveTransport(transportInfo, out transport))
                {
                    transport.PacketReceived -= Transport_PacketReceived;
                    transport.Closed -= Transport_Closed;

                    _transportFactoryContainer.RemoveTransport(transport);

                    // TryRemovePort is called for every removed transport; a client transport
                    // whose port was never recorded just finds nothing to remove.
                    _listenPorts.TryRemovePort(transport.LocalAddress, transport.LocalPort, transport.Protocol);

                    _depacketizerContainer.RemoveDepacketizer(transportInfo);

                    LogManager.LogWithCode(_logger, 30003, transportInfo, true);

                    return true;
                }

                LogManager.LogWithCode(_logger, 30003, transportInfo, false);
                return false;
            }
        }

        /// <summary>
        /// Event is raised when transport is closed
        /// </summary>
        public event EventHandler<TransportClosedEventArgs> TransportClosed;

        private void OnTransportClosed(TransportClosedEventArgs args)
        {
            // The delegate is copied to a local first, so a handler that unsubscribes on another
            // thread between the check and the call cannot cause a null call.
            var handler = TransportClosed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Stops listening on one port. The factory is found by the same share-mode rule used when
        /// listening began, and the result says whether this layer's listen record ended up
        /// removed.
        /// </summary>
        public bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType)
        {
            ITransportFactory transportFactory;
            if (transportType == TransportType.Udp)
                transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);
            else
                transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Exclusive);

            if (transportFactory == null)
            {
                return false;
            }

            bool result = false;
            var unsubscribePortResult = transportFactory.UnsubscribeListenPort(port, ConnectionReceived);
            
            // After a successful unsubscribe the record is removed, and the result is true whether
            // or not a record was found.
            if (unsubscribePortResult == UnsubscribePortResult.Success)
            {
                _listenPorts.TryRemovePort(localAddress, port, transportType);
                
                result = true;
            }
            else if (unsubscribePortResult == UnsubscribePortResult.NotContains)
            {
                if (_listenPorts.TryRemovePort(localAddress, port, transportType))
                    result = true;
            }

            // Any other unsubscribe result returns false and keeps the listen record.
            return result;
        }

        /// <summary>
        /// Unsubscribes every recorded port on every address and protocol. The result turns false
        /// when a factory is missing or any single port does not unsubscribe with Success, but the
        /// loop keeps going over the rest.
        /// </summary>
        public bool UnsubscribeListenPorts()
        {
            bool result = true;

            foreach (var rec in _listenPorts.Collection)
            {
                var transportType = rec.Key.TransportType;
                var localAddress = rec.Key.LocalAddress;

                ITransportFactory transportFactory;
                if (transportType == TransportType.Udp)
                {
                    transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);
                }
                else
                {
                    transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Exclusive);
                }

                if (transportFactory == null)
                {
                    result = false;
                    continue;
                }

                foreach (var port in rec.Value)
                {
                    if (transportFactory.UnsubscribeListenPort(port, ConnectionReceived) !=
                        UnsubscribePortResult.Success)
                        result = false;
                }
            }

            // All records are cleared even when some unsubscribes failed, so a later ListenPort
            // can try those ports again.
            _listenPorts.Collection.Clear();

            return result;
        }

        /// <summary>
        /// Shuts everything down in order: listen ports first, so no new connections arrive, then
        /// each transport is detached and released, then every factory is closed, and finally the
        /// registry is emptied.
        /// </summary>
        public void CloseTransports()
        {
            UnsubscribeListenPorts();

            var transports = _transportContainer.GetAllTransports();

            foreach (var transport in transports)
            {
                // Only PacketReceived is detached here; depacketizers and the pair mappings in the
                // selector are left as they are.
                transport.PacketReceived -= Transport_PacketReceived;
                _transportFactoryContainer.RemoveTransport(transport);
            }

            var factories = _transportFactoryContainer.GetAll();

            foreach (var factory in factories)
            {
                factory.Close();
            }

            _transportContainer.Clear();

            LogManager.LogWithCode(_logger, 30004);
        }

        /// <summary>
        /// Takes the remote address's text form as the connect target, so the connect goes to the
        /// IP address itself rather than to a domain name.
        /// </summary>
        public TransportInfo CreateAndConnectTransport(TransportInfo transportInfo)
        {
            return this.CreateAndConnectTransport(transportInfo.LocalEndPoint.Address.ToString(), transportInfo.LocalEndPoint.Port,
                transportInfo.Protocol, transportInfo.RemoteEndPoint, transportInfo.RemoteEndPoint.Address.ToString());
        }

        /// <summary>
        /// Only transports already known to the selector can be connected; an unknown TransportInfo
        /// returns false without logging.
        /// </summary>
        public bool ConnectTransport(TransportInfo transportInfo, string remoteAddress, int remotePort)
        {
            var transport = GetTransport(transportInfo);

            if (transport != null)
            {
                var result = transport.Connect(remoteAddress, remotePort);

                LogManager.LogWithCode(_logger, 30002, result);

                return result;
            }

            return false;
        }


        /// <summary>
        /// Callback given to every factory listen call, and run for each accepted inbound
        /// connection. It registers the new transport and its depacketizer, subscribes to its
        /// packets and close events, then raises TransportConnected.
        /// </summary>
        public void ConnectionReceived(object sender, GenericEventArgs<ITransport> trans)
        {
            var transport = trans.Item;

            LogManager.LogWithCode(_logger, 30005, transport.RemoteAddress, transport.RemotePort, transport.LocalAddress, transport.LocalPort, transport.Protocol);

            var localIPEndPoint = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
            // An accepted connection whose addresses cannot be turned into endpoints raises a
            // VoIPException back into the factory's callback path instead of being registered.
            if (localIPEndPoint == null)
                throw new VoIPException(10011, "Cannot create SIP transport: Invalid local address or port cannot be created.", null);

            var remoteIPEndPoint = IPEndPointResolver.CreateIPEndPoint(transport.RemoteAddress, transport.RemotePort);
            if (remoteIPEndPoint == null)
                throw new VoIPException(10012, "Cannot create SIP transport: Invalid remote address.", null);
            var transportInfo = new TransportInfo(localIPEndPoint, transport.Protocol, remoteIPEndPoint);

            // Registration comes before the event subscriptions, so a packet raised right after
            // subscribing already finds its depacketizer.
            _transportContainer.AddTransport(transportInfo, transport);
            _depacketizerContainer.AddDepacketizer(transportInfo);

            transport.PacketReceived += Transport_PacketReceived;
            transport.Closed += Transport_Closed;

            OnTransportConnected(transportInfo);
        }

        /// <summary>
        /// Event is raised when transport is connected
        /// </summary>
        public event EventHandler<TransportInfo> TransportConnected;

        private void OnTransportConnected(TransportInfo transportInfo)
        {
            var handler = TransportConnected;
            if (handler != null)
            {
                handler(this, transportInfo);
            }
        }

        /// <summary>
        /// Returns the IP end point that the protocol layer listens to.
        /// </summary>
        /// <param name="localAddress">Local IP address where the protocol layer has to listen</param>
        /// <param name="transportType">Transport type</param>
        public IPEndPoint ListenPort(string localAddress, TransportType transportType)
        {
            // This lookup picks the factory by the same rule as the per-port overload below:
            // shared for UDP and exclusive for the other protocols.
            ITransportFactory transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType,
                transportType == TransportType.Udp ? TransportShareMode.Shared : TransportShareMode.Exclusive);

            // With no factory for that address and protocol there is nothing to bind, so null is
            // returned instead of an exception.
            if (transportFactory == null)
            {
                return null;
            }

            bool isBound = false;

            // Scans from MinPort up to MaxPort exclusive and stops at the first port that binds.
            // Example: MinPort 5060 and MaxPort 5070 with 5060 already recorded: the per-port call
            // refuses 5060, binds 5061, and the endpoint returned ends in 5061.
            int boundedPort = transportFactory.MinPort;

            lock (_lockObj)
            {
                // Up to five outer passes. Setting attempt to 0 after a bind makes the
                // post-decrement test fail, so the outer loop stops too.
                for (int attempt = 5; attempt-- > 0;)
                {
                    for (; boundedPort < transportFactory.MaxPort; _lastUsedPort++, boundedPort++)
                    {
                        isBound = ListenPort(localAddress, boundedPort, transportType);
                        if (isBound)
                        {
                            attempt = 0;
                            break;
                        }
                    }
                }
            }

            // Log code 30006 and the exception message are only reached when no port in the range
            // bound.
            if (isBound == false)
            {
                LogManager.LogWithCode(_logger, 30006, localAddress, transportType);
                throw new VoIPException(10005, "Can't get sip port " + _lastUsedPort + " on network interface (" + transportFactory.LocalAddress +") !", null);
            }

            // The address comes from the factory's own LocalAddress, parsed as an IP literal, so
            // the returned endpoint shows where the factory actually bound.
            return new IPEndPoint(IPAddress.Parse(transportFactory.LocalAddress), boundedPort);
        }

        /// <summary>
        /// Listens on one port on every local address the factory container knows. The &amp;=
        /// operator still evaluates each call, so every address is tried, and the result is true
        /// only if all succeed; an empty address list gives true.
        /// </summary>
        public bool ListenPort(int port, TransportType transportType)
        {
            List<string> localIPs = _transportFactoryContainer.GetLocalAddresses();

            var result = true;

            foreach (var localIP in localIPs)
            {
                result &= ListenPort(localIP, port, transportType);
            }

            return result;
        }

        public bool ListenPort(string localAddress, int port, TransportType transportType)
        {
            // A port already recorded for this address and protocol is refused before any factory
            // is asked, which is how the automatic scan skips ports in use.
            var listeningPorts = _listenPorts.TryGetListenPorts(localAddress, transportType);
            foreach (var p in listeningPorts)
            {
                if (p == port)
                {
                    return false;
                }
            }

            ITransportFactory transportFactory;
            if (transportType == TransportType.Udp)
                transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);
            else
                transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Exclusive);

            if (transportFactory == null)
            {
                return false;
            }

            // Inbound connections on this port are reported to ConnectionReceived; the port is
            // recorded only when the factory reports success.
            var result = transportFactory.ListenPort(port, ConnectionReceived);
            if (result)
            {
                _listenPorts.TryAddPort(localAddress, port, transportType);
            }

            return result;
        }

        #region ISIPProtocolLayer Members

        /// <summary>
        /// Target of every validated incoming message. If it is unset, the handoff throws inside
        /// SIPMessageReceived and is logged there.
        /// </summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        /// <summary>
        /// Not used in this case
        /// </summary>
        /// <param name="msg"></param>
        public void HandleMessage(SIPMessage msg)
        {
        }

        #endregion

        /// <summary>
        /// creates a client transport
        /// </summary>
        /// <param name="localPort">if localPort is 0 a random local port will be used.</param>
        public TransportInfo CreateClientTransport(string localAddress, int localPort, TransportType protocol,
                                                   IPEndPoint remoteEP)
        {
            // Held for the whole lookup-or-create, so two callers asking for the same
            // TransportInfo cannot both create a transport.
            lock (_lockObj)
            {
                var endPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, localPort);

                // The lookup key uses the requested local port, which is 0 when the caller lets
                // the factory choose.
                var requestTransport = new TransportInfo(endPoint, //local IPEndPoint
                                                         protocol,
                                                         remoteEP);

                // An existing transport is reused and the request's own TransportInfo is returned
                // unchanged, with no new handlers attached.
                if (_transportContainer.GetTransport(requestTransport) != null)
                {
                    return requestTransport;
                }

                ITransport transport;

                if (protocol == TransportType.Udp)
                    transport = _transportFactoryContainer.CreateTransport(localAddress, localPort, protocol, TransportShareMode.Shared);
                else
                    transport = _transportFactoryContainer.CreateTransport(localAddress, localPort, protocol, TransportShareMode.Exclusive);

                if (transport == null)
                {
                    // Stcp gets its own error code, since a null transport here means the
                    // protocol has no factory.
                    if (protocol == TransportType.Stcp)
                        throw new VoIPException(10009,
                            "Cannot create SIP transport: Not supported protocol (" + protocol + ")", null);

                    throw new VoIPException(10010,
                        string.Format("Cannot create SIP transport: Invalid local address {0} or all ports are busy.", localAddress), null);
                }

                // Both the direct PacketHandler and the PacketReceived event point at the same
                // handler.
                transport.PacketHandler = Transport_PacketReceived;
                transport.PacketReceived += Transport_PacketReceived;
                transport.Closed += Transport_Closed;
                
                var ipEndPoint = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
                if (ipEndPoint == null)
                    throw new VoIPException(10011, "Cannot create SIP transport: Invalid local address or port cannot be created.", null);

                // The stored key uses the port the transport really bound, which differs from the
                // request when localPort was 0.
                var newTransportInfo = new TransportInfo(ipEndPoint, 
                    protocol, remoteEP);

                _transportContainer.AddTransport(newTransportInfo, transport);
                _depacketizerContainer.AddDepacketizer(newTransportInfo);

                LogManager.LogWithCode(_logger, 30000, newTransportInfo);
                return newTransportInfo;
            }
        }

        /// <summary>
        /// Opens a transport from a full TransportInfo, connects it to the remote endpoint and
        /// registers it only if the connect succeeds. Any exception, including the VoIPException
        /// thrown below, becomes a false result.
        /// </summary>
        public bool CreateServerTransport(TransportInfo transportInfo)
        {
            try
            {
                var localAddressPort = transportInfo.LocalEndPoint;
                var localProtocol = transportInfo.Protocol;
                var remoteAddressPort = transportInfo.RemoteEndPoint;

                ITransport transport;

                if (transportInfo.Protocol == TransportType.Udp)
                    transport = _transportFactoryContainer.CreateTransport(localAddressPort.Address.ToString(),
                    localAddressPort.Port, localProtocol, TransportShareMode.Shared);
                else
                    transport = _transportFactoryContainer.CreateTransport(localAddressPort.Address.ToString(),
                    localAddressPort.Port, localProtocol, TransportShareMode.Exclusive);

                if (transport == null)
                {
                    return false;
                }

                // The result of Connect decides whether the transport is registered, and it is
                // returned: a failed connect releases the transport and returns false.
                var result = transport.Connect(remoteAddressPort.Address.ToString(), remoteAddressPort.Port);

                // The endpoint is built before the connect result is checked, so an unresolvable
                // local address throws even after a successful connect and is then turned into
                // false by the catch.
                var ipEndPoint = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
                if (ipEndPoint == null)
                    throw new VoIPException(10011, "Cannot create SIP transport: Invalid local address or port cannot be created.", null);

                if (result)
                {
                    var newTransportInfo = new TransportInfo(ipEndPoint, 
                        localProtocol, remoteAddressPort);

                    // Unlike CreateClientTransport, the transport is registered before its
                    // handlers are attached.
                    _transportContainer.AddTransport(newTransportInfo, transport);
                    _depacketizerContainer.AddDepacketizer(newTransportInfo);

                    transport.PacketHandler = Transport_PacketReceived;
                    transport.PacketReceived += Transport_PacketReceived;
                    transport.Closed += Transport_Closed;
                }
                else
                {
                    _transportFactoryContainer.RemoveTransport(transport);
                }
                // Logs with the caller's TransportInfo, not the registered one, for both success
                // and failure.
                LogManager.LogWithCode(_logger, 30001, transportInfo);
                return result;
            }
            
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets an SDPMessageManipulator instance
        /// </summary>
        public void SetSDPMessageManipulator(ISDPMessageManipulator manipulator)
        {
            // Null is ignored, so the current manipulator stays in place.
            if (manipulator == null)
            {
                return;
            }
            _sdpMessageManipulator = manipulator;
            LogManager.LogWithCode(_logger, 30014, manipulator.GetType().Name);
        }

        /// <summary>
        /// Runs the outgoing body through the SDP manipulator. An empty body skips it and a null
        /// result keeps the original. Otherwise the body is written back into msg itself, so the
        /// caller's message object is changed.
        /// </summary>
        private SIPMessage ManipulateOutgoingSDPMessage(SIPMessage msg)
        {
            if (string.IsNullOrEmpty(msg.Body))
            {
                return msg;
            }
            var messageInfo = new MessageModifierInfo(msg.Body, msg.TransportInfo);
            var manipulatedMessageBody = _sdpMessageManipulator.ModifyOutgoingMessage(messageInfo);
            if (manipulatedMessageBody == null)
            {
                return msg;
            }

            // Only a real change is logged, but SetBody runs even when the text is unchanged.
            if (manipulatedMessageBody != msg.Body)
            {
                LogManager.LogWithCode(_logger, 30016, msg.Body, manipulatedMessageBody);
            }

            msg.SetBody(manipulatedMessageBody);

            return msg;
        }


        /// <summary>
        /// Gives only the part after the header block to the SDP manipulator and rebuilds the
        /// message from the untouched header part, the blank-line separator and the returned body;
        /// a null result leaves the message unchanged.
        /// </summary>
        private void manipulateIncomingSDPMessage(ref string message, TransportInfo transportInfo)
        {
            var originalMessage = message;
            // Header part and body are split at the first blank line. RemoveEmptyEntries also
            // drops empty pieces, so a message with no body yields a single element and is left
            // untouched. The split stops after the first blank line, so the whole remainder goes
            // to the manipulator and is kept in the rebuilt message.
            var splitMessage = message.Split(new string[] { "\r\n\r\n" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (splitMessage.Length > 1
                && !string.IsNullOrEmpty(splitMessage[1])
                )
            {
                var msgInfo = new MessageModifierInfo(splitMessage[1], transportInfo);
                var manipulatedBody = _sdpMessageManipulator.ModifyIncomingMessage(msgInfo);
                if (manipulatedBody != null)
                {
                    message = splitMessage[0] + "\r\n\r\n" + manipulatedBody;
                    LogManager.LogWithCode(_logger, 30017, originalMessage, message);
                }
            }
        }


        /// <summary>
        /// SDP changes come first and are written into msg, so the SIP-level step below works from
        /// a message that already carries the changed body.
        /// </summary>
        private string SIPMessageToString(SIPMessage msg)
        {
            var manipulatedSdpMessage = ManipulateOutgoingSDPMessage(msg);
            return ManipulateOutgoingSIPMessage(manipulatedSdpMessage);
        }

        /// <summary>
        /// The SIP manipulator gets the text after SDP manipulation, so it sees any body changes
        /// already made.
        /// </summary>
        private string ManipulateIncomingMessage(string m, TransportInfo transportInfo)
        {
            var message = m;

            manipulateIncomingSDPMessage(ref message, transportInfo);

            manipulateIncomingSIPMessage(ref message, transportInfo);

            return message;
        }

        /// <summary>
        /// Sets an SIPMessageManipulator instancce
        /// </summary>
        public void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            // Null is ignored, so the current manipulator stays in place.
            if (manipulator == null)
            {
                return;
            }
            _messageManipulator = manipulator;
            LogManager.LogWithCode(_logger, 30013, manipulator.GetType().Name);
        }

        /// <summary>
        /// Builds the outgoing string in two stages. First, headers from PrepareAdditionalHeaders
        /// are added after the existing ones by building a new Request or Response, which leaves
        /// msg unchanged. Then ModifyOutgoingMessage can rewrite the whole string, where null means
        /// keep it.
        /// </summary>
        private string ManipulateOutgoingSIPMessage(SIPMessage msg)
        {
            var message = msg.SIPStringPart();

            var messageInfo = new MessageModifierInfo(message, msg.TransportInfo);
            var preparedHeaders = _messageManipulator.PrepareAdditionalHeaders(messageInfo);
            // A null or empty header list skips the rebuild, and the string from SIPStringPart is
            // used as it is.
            if (preparedHeaders != null && preparedHeaders.Count() != 0)
            {
                var headers = new List<Header>();
                foreach (var header in msg.Headers)
                {
                    headers.Add(header);
                }

                foreach (var preparedHeader in preparedHeaders)
                {
                    headers.Add(preparedHeader.ExtensionHeader);
                }

                SIPMessage newMessageWithPreparedHeaders = null;
                // Anything that is not a Request is cast to Response, and the new message keeps
                // the original start line and body.
                if (msg is Request)
                {
                    newMessageWithPreparedHeaders = new Request((msg as Request).RequestLine, headers, msg.Body);
                }
                else
                {
                    newMessageWithPreparedHeaders = new Response((msg as Response).StatusLine, headers, msg.Body);
                }


                message = newMessageWithPreparedHeaders.SIPStringPart();
            }

            // The second manipulator call sees the string with the added headers, not the original
            // one.
            messageInfo = new MessageModifierInfo(message, msg.TransportInfo);
            var manipulatedMessage = _messageManipulator.ModifyOutgoingMessage(messageInfo);

            if (manipulatedMessage == null)
            {
                manipulatedMessage = message;
            }
            else
            {
                LogManager.LogWithCode(_logger, 30015, message, manipulatedMessage);
            }

            return manipulatedMessage;
        }


        /// <summary>
        /// Manipulates an incoming message in a string depandable manner
        /// </summary>
        /// <param name="message">SIP message</param>
        /// <param name="transportInfo">Transport information about the message</param>
        private void manipulateIncomingSIPMessage(ref string message, TransportInfo transportInfo)
        {
            // Kept only so the log entry can show the text before and after.
            var originalMessage = message;
            var msgInfo = new MessageModifierInfo(message, transportInfo);

            var manipulatedMessage = _messageManipulator.ModifyIncomingMessage(msgInfo);

            if (manipulatedMessage != null)
            {
                message = manipulatedMessage;
                LogManager.LogWithCode(_logger, 30018, originalMessage, message);
            }
        }

        /// <summary>
        /// Entry point for raw packets from any registered transport. The lookup key comes from the
        /// transport's own local and remote addresses, while the packet's source endpoint is used
        /// only for logging and error reports.
        /// </summary>
        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs)
        {
            var transport = (ITransport)sender;

            var remoteEP = genericEventArgs.Item.Item1;

            var msgLocalIP = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
            var msgRemoteIP = IPEndPointResolver.CreateIPEndPoint(transport.RemoteAddress, transport.RemotePort);

            var transportInfo = new TransportInfo(
                                                msgLocalIP,
                                                transport.Protocol,
                                                msgRemoteIP
                                               );

            // The payload is always decoded as UTF-8, whatever encoding the sender used.
            var message = System.Text.Encoding.UTF8.GetString(genericEventArgs.Item.Item2);

            SIPPacketReceived(transport, remoteEP, transportInfo, message);
        }

        private void SIPPacketReceived(ITransport transport, IPEndPoint remoteEP, TransportInfo transportInfo, string m)
        {
            // Manipulation runs on the raw text before depacketizing, so manipulators may see a
            // partial message or several messages in one string.
            var message = ManipulateIncomingMessage(m, transportInfo);

            IEnumerable<SIPMessage> messages = null;
            try
            {
                // Getting the depacketizer and parsing share one try block, so a missing
                // depacketizer and a parse error are both logged with code 30011 and leave
                // messages null.
                var depacketizer = _depacketizerContainer.GetDepacketizer(transportInfo);

                messages = depacketizer.ReceivePacket(message);
            }
            catch (Exception)
            {
                LogManager.LogWithCode(_logger, 30011, remoteEP.Address, remoteEP.Port, transport.Protocol, message);
            }

            // No complete message yet, for example a partial stream segment kept in the
            // depacketizer, ends processing after a log entry.
            if (messages == null || !messages.Any())
            {
                try
                {
                    LogManager.LogWithCode(_logger, 30012, message);
                }
                catch (Exception)
                {
                    // If logging the text throws, it is logged again as Base64 of its ASCII bytes.
                    string base64Message = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(message));
                    LogManager.LogWithCode(_logger, 30012, base64Message);
                }

                return;
            }

            // A transport bound to the wildcard address gets a second TransportInfo with local
            // address 0.0.0.0. The selector maps the concrete key to that pair, and messages are
            // passed upward with the wildcard form.
            if (transport.LocalAddress == "0.0.0.0")
            {
                var endPoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), transport.LocalPort);
                var transportInfoPair = new TransportInfo(endPoint, //local IPEndPoint
                                                                transport.Protocol,
                                                                transportInfo.RemoteEndPoint);

                _transportSelector.AddTransportInfoPair(transportInfo, transportInfoPair);
                transportInfo = transportInfoPair;
            }

            logReceivePacket(remoteEP, message);

            // One packet can hold several messages; each one gets its SDP parsed and goes through
            // validation and the upward handoff on its own.
            foreach (var msg in messages)
            {
                _sdpParser.ParseSDP(msg);
                SIPMessageReceived(msg, transportInfo);
            }
        }

        /// <summary>
        /// Static, so it is one lock for every instance of this class in the process.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Writes the packet to a per-peer log source named "address:port" only when such a source
        /// exists, so peers without one are not logged at this level.
        /// </summary>
        private void logReceivePacket(IPEndPoint remoteEP, string message)
        {
            var ipBasedName = remoteEP.Address?.ToString() + ":" + remoteEP.Port;

            OzLogSource ozLogSource;
            if (!OzLogSource.Exists(ipBasedName, out ozLogSource))
                return;

            OzLogger.Log(ozLogSource, LogLevel.FULL, "--->", message);
        }

        /// <summary>
        /// Validates a parsed message, logs it, adds the Via received parameter for requests when
        /// needed, stamps the TransportInfo and hands it to the upper layer. Any exception,
        /// including one from the upper layer, is caught and logged with code 30019 so the receive
        /// loop keeps going.
        /// </summary>
        private void SIPMessageReceived(SIPMessage msg, TransportInfo transportInfo)
        {
            try
            {
                var isValid = _messageValidator.IsValid(msg);

                if (!isValid)
                {
                    LogManager.LogWithCode(_logger, 30011, transportInfo.RemoteEndPoint.Address,
                        transportInfo.RemoteEndPoint.Port, transportInfo.Protocol, msg.SIPStringPart());
                    return;
                }
                
                LogManager.LogWithCode(_logger, 30010, transportInfo.RemoteEndPoint.Address, transportInfo.RemoteEndPoint.Port, transportInfo.Protocol, msg.SIPStringPart());
                _logger.Log(LogLevel.VERBOSE, 30009, msg.SIPStringPart());

                if (msg is Request)
                {
                    var via = msg.GetFirstVia();
                    IPAddress expeAddr;
                    if (!IPAddress.TryParse(via.SentBy.Item1, out expeAddr) 
                        || (via.SentBy.Item1 != transportInfo.RemoteEndPoint.Address.ToString()))
                    {
                        var param = new ViaParams("received", transportInfo.RemoteEndPoint.Address.ToString());
                        via.AddFirstViaParam(param);
                    }
                }

                // Set just before the handoff, so a reply built from this message goes back on the
                // same transport, or on its wildcard pair.
                msg.TransportInfo = transportInfo;
                ItsUpperLayer.HandleMessage(msg);
            }

            catch (Exception e)
            {
                LogManager.LogWithCode(_logger, 30019, transportInfo.RemoteEndPoint, e, msg.SIPStringPart());
            }
        }

        /// <summary>
        /// Entry point for outgoing messages from the layer above. A message that is neither a
        /// Request nor a Response is dropped without notice.
        /// </summary>
        public void TransmitMessage(SIPMessage msg)
        {
            if (msg is Request)
            {
                Request request = msg as Request;
                SendRequest(request);
            }
            else if (msg is Response)
            {
                Response response = msg as Response;
                SendResponse(response);
            }
        }


        /// <summary>
        /// Requests always go on the transport named in their TransportInfo, with no fallback; a
        /// missing transport only raises TransportClosed.
        /// </summary>
        private void SendRequest(Request msg)
        {
            SendMessageOnExistingTransport(msg);
        }

        /// <summary>
        /// Turns the message into text and sends it on its registered transport. When that
        /// transport is gone it raises TransportClosed carrying the message so listeners can react,
        /// and returns false so response routing can fall back.
        /// </summary>
        private bool SendMessageOnExistingTransport(SIPMessage msg)
        {
            // Serialising first means manipulation runs, and changes msg's body, even when no
            // transport is found afterwards.
            var message = SIPMessageToString(msg);

            var packet = CreatePacket(message);
            var existingTransportInfo = msg.TransportInfo;

            var existingTransport = GetTransport(msg);
            if (existingTransport == null)
            {
                var eventArgs = new TransportClosedEventArgs
                {
                    LocalAddress = existingTransportInfo.LocalEndPoint.Address.ToString(),
                    LocalPort = existingTransportInfo.LocalEndPoint.Port,
                    Protocol = existingTransportInfo.Protocol,
                    RemoteAddress = existingTransportInfo.RemoteEndPoint.Address.ToString(),
                    RemotePort = existingTransportInfo.RemoteEndPoint.Port,
                    SIPMessage = msg
                };
                OnTransportClosed(eventArgs);
                return false;
            }

            SendPacket(existingTransport, packet, message);

            return true;
        }

        /// <summary>
        /// Sends to an explicit address and port. It uses the message's registered transport when
        /// there is one, otherwise it creates a shared transport on the message's local address,
        /// connects it to the target and sends through it; a failed create or connect drops the
        /// message with no log entry.
        /// </summary>
        private void SendMessageToRemote(SIPMessage msg, string remoteAddress, int remotePort)
        {
            var message = SIPMessageToString(msg);

            logSendPacket(remoteAddress, remotePort, message);

            var packet = CreatePacket(message);
            var transport = GetTransport(msg);

            if (transport != null)
            {
                // The explicit destination overrides the transport's own remote endpoint, which
                // matters for shared UDP transports.
                SendPacket(transport, packet, message, remoteAddress, remotePort);
                return;
            }

            var protocol = msg.TransportInfo.Protocol;
            var endPoint = msg.TransportInfo.LocalEndPoint;
            transport = _transportFactoryContainer.CreateTransport(endPoint.Address.ToString(), protocol, TransportShareMode.Shared);
            if (transport == null)
                return;

            if (!transport.Connect(remoteAddress, remotePort))
                return;

            // A freshly connected transport already knows its peer, so it is sent to with no
            // explicit endpoint.
            SendPacket(transport, packet, message);
        }

        /// <summary>
        /// Mirror of logReceivePacket for the send direction, keyed by the destination
        /// "address:port".
        /// </summary>
        private void logSendPacket(string remoteAddress, int remotePort, string message)
        {
            var ipBasedName = remoteAddress + ":" + remotePort;

            OzLogSource ozLogSource;
            if (!OzLogSource.Exists(ipBasedName, out ozLogSource))
                return;

            OzLogger.Log(ozLogSource, LogLevel.FULL, "<---", message);
        }

        private IPacket CreatePacket(string message)
        {
            return new StringPacket(message);
        }

        /// <summary>
        /// Sends to an explicit destination. A destination that cannot be turned into an endpoint
        /// is logged with code 30518 and dropped.
        /// </summary>
        private void SendPacket(ITransport transport, IPacket packet, string message,
                                string remoteAddress, int remotePort)
        {
            LogManager.LogWithCode(_logger, 30008, transport.RemoteAddress, transport.RemotePort, transport.Protocol, message);
            _logger.Log(LogLevel.VERBOSE, 30007, message);


            var ipEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort);

            if (ipEndPoint == null)
            {
                LogManager.LogWithCode(_logger, 30518, transport.RemoteAddress, transport.RemotePort, transport.Protocol, message);
                return;
            }
            transport.Send(packet, ipEndPoint);
        }

        /// <summary>
        /// A null endpoint makes the transport send to the peer it is connected to.
        /// </summary>
        private void SendPacket(ITransport transport, IPacket packet, string message)
        {
            LogManager.LogWithCode(_logger, 30008, transport.RemoteAddress, transport.RemotePort, transport.Protocol, message);
            _logger.Log(LogLevel.VERBOSE, 30007, message);
            transport.Send(packet, null);

        }


        /// <summary>
        /// RFC 3261 - 18.2.2.
        /// </summary>
        private void SendResponse(Response resp)
        {
            // Routing rests on the first Via only, and each branch below is tried in order with
            // the first match winning.
            var firstVia = resp.GetFirstVia();

            // Reliable transports such as TCP or TLS first try the connection the request came in
            // on.
            if (firstVia.FirstViaParam.SendProtocol.Transport.Value.IsReliable())
            {
                SendResponseReliable(resp, firstVia);
                return;
            }

            // Next, an maddr parameter routes the response to that address.
            var maddr = firstVia.FirstViaParam.GetParam(ViaParamsType.MAddr);
            if (maddr != null)
            {
                SendResponseMaddr(resp, firstVia, maddr);
                return;
            }

            // Then rport together with received sends the response back to the source address and
            // port of the request.
            var rport = firstVia.FirstViaParam.GetExtensionParam("rport");
            var received = firstVia.FirstViaParam.GetParam(ViaParamsType.Received);
            if (rport != null && received != null)
            {
                SendResponseRPort(resp, received, rport);
                return;
            }

            // Otherwise it is plain unicast to the received address or the source address, at the
            // sent-by port.
            SendResponseUnreliableUnicast(resp, firstVia);
        }

        private void SendResponseReliable(Response resp, Via firstVia)
        {
            // If the original connection still exists the response goes there and nothing else is
            // tried.
            if (SendMessageOnExistingTransport(resp))
                return;

            var received = firstVia.FirstViaParam.GetParam(ViaParamsType.Received);

            // With no received parameter there is no fallback address, so the response is dropped.
            if (received == null)
                return;

            var remoteAddress = received.Value;
            int remotePort;

            var port = firstVia.SentBy.Item2;
            remotePort = port != null ? port.Value : (firstVia.FirstViaParam.SendProtocol.Transport.Value == TransportType.Tls ? 5061 : 5060);

            SendMessageToRemote(resp, remoteAddress, remotePort);
        }

        private void SendResponseMaddr(Response resp, Via firstVia, ViaParams maddrParam)
        {
            var remoteAddress = maddrParam.Value;

            var sent_by_port = firstVia.SentBy.Item2;
            // The maddr target uses the sent-by port, or 5060 when none is given.
            var remotePort = sent_by_port != null ? sent_by_port.Value : 5060;

            // The TTL is read and given a default of 1, but it does not change the send below.
            var ttlParam = firstVia.FirstViaParam.GetParam(ViaParamsType.Ttl);

            int clientTtl;
            if (ttlParam == null || !int.TryParse(ttlParam.Value, out clientTtl))
                clientTtl = 1;

            SendMessageToRemote(resp, remoteAddress, remotePort);
        }

        private void SendResponseRPort(Response resp, ViaParams received, ViaParams rport)
        {
            int remotePort;
            // If rport is empty or not a number, the port the request came from is used.
            if (!int.TryParse(rport.Value, out remotePort) || remotePort == 0)
                remotePort = resp.TransportInfo.RemoteEndPoint.Port;

            SendMessageToRemote(resp, received.Value, remotePort);
        }

        private void SendResponseUnreliableUnicast(Response resp, Via firstVia)
        {
            var remoteAddress = resp.TransportInfo.RemoteEndPoint.Address.ToString();

            var received = firstVia.FirstViaParam.GetParam(ViaParamsType.Received);
            if (received != null)
                remoteAddress = received.Value;

            var sent_by_port = firstVia.SentBy.Item2;
            var remotePort = sent_by_port != null ? sent_by_port.Value : 5060;

            SendMessageToRemote(resp, remoteAddress, remotePort);
        }
    }
}
