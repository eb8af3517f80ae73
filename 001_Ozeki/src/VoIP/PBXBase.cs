/*
 * Runs a server-side SIP PBX whose constructor builds a dependency container and resolves its
 * collaborators from it. Start and Stop run under one lock and flip a started flag that the
 * explicit IPBXBase callbacks check, so SIP events that arrive while stopped get default answers
 * and never reach the protected virtual hooks. SetListenPort binds SIP transports to one local
 * address or to every local address, then copies the listened endpoints into the configurator.
 * Subclasses customize behavior by overriding OnStart, OnStop and the On... hooks. The base hooks
 * keep the extension container in step with registrations and pass incoming calls to the call
 * manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The IPBXBase members are implemented explicitly, so code calling through the interface goes
    /// through those wrappers before the protected hooks run.
    /// </summary>
    public class PBXBase : IPBXBase
    {
        private IServerTransportRemover _sipTransportRemover;
        private ListenPortContainer _listenPortContainer;
        private ListenPortConfigContainer _listenPortConfigContainer;
        private TransportFactoryManager _transportFactoryManager;
        private AuthManagerUAS _authManager;
        private INotifySenderUA _notifierUA;
        private IConfigurator _config;
        private IPBXLicenseFilter _licenseFilter;
        private ISIPExtensionRegisterContainer _sipExtensionContainer;
        private IRegistrar _registrar;
        /// <summary>
        /// Set by Start and cleared as the last step of Stop; the explicit callbacks read it
        /// without taking _sync.
        /// </summary>
        private bool _started;
        /// <summary>
        /// True only while OnStart or OnStop is running, which lets an override call SetListenPort
        /// even though _started is already true.
        /// </summary>
        private bool _startStopRunning;
        /// <summary>
        /// One lock serializes Start, Stop, Reinitialize and SetListenPort against each other.
        /// </summary>
        private object _sync;

        private SIPExtensionKeepaliveService _keepaliveService;

        private ICallManager _callManager;
        private IExtensionContainer _extensionContainer;

        private ISIPTransportLayer _sipTransportLayer;

        /// <summary>
        /// Stops the PBX and gives the transport factory a new port range; nothing restarts it, so
        /// Start must be called again afterwards.
        /// </summary>
        public void Reinitialize(int minPort, int maxPort)
        {
            TransportFactoryManager factory = DependencyGraph.Resolve<TransportFactoryManager>();
            lock (_sync)
            {
                Stop();
                factory.Reinitialize(minPort, maxPort);
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                // A second Start while already started does nothing; OnStart does not run twice.
                if (_started == true)
                    return;
                _started = true;
                // The flag stays set through OnStart, so listen ports can be configured from
                // inside an override.
                _startStopRunning = true;

                startKeepAliveService();
                OnStart();

                _startStopRunning = false;
            }
        }

        protected virtual void OnStart()
        {
        }

        private void createKeepAliveService()
        {
            _keepaliveService = DependencyGraph.Resolve<SIPExtensionKeepaliveService>();
        }

        private void startKeepAliveService()
        {
            _keepaliveService.Start();
        }

        private void stopKeepAliveService()
        {
            _keepaliveService.Stop();
        }

        public bool SetListenPort(String localAddress, int port, TransportType transportType)
        {
            lock (_sync)
            {
                // Before the first Start, _started is false and ports can be set freely; after
                // Start they can be set only from inside OnStart or OnStop.
                if (_started == true && _startStopRunning == false)
                    throw new Exception("PBX must be stopped to set listen port!");

                // To listen on any IP address, the local address is null (C# code) / 0.0.0.0 (ozk file).
                // This will listen on all IP addresses. (C# code).
                if (localAddress == null || localAddress.Trim() == "0.0.0.0")
                {
                    return ListenAnyPort(port, transportType);
                }

                // To listen on any IPv6 address, the local address is :: (C# code).
                // This binds to all IPv6 addresses.
                if (localAddress.Trim() == "::")
                {
                    return ListenAnyPort(port, transportType, includeIPv4: false, includeIPv6: true);
                }

                // Resolves a host name to an address and throws VoIPException unless the result
                // belongs to this machine, so a bad address registers nothing.
                localAddress = CheckLocalAddress(localAddress);
                // The transport factory for this address and transport is registered before the
                // transport layer is asked to listen; ListenAnyPort keeps the same order.
                RegisterTransportFactory(localAddress, transportType);



                // On failure it returns false before recording anything, so the config container
                // holds only bindings that succeeded.
                if (_sipTransportLayer.ListenPort(localAddress, port, transportType) == false)
                    return false;


                _listenPortConfigContainer.TryAddPort(localAddress, port, transportType);



                UpdateListenPortConfig();

                return true;
            }
        }

        /// <summary>
        /// Binds the port on every local address of the chosen families plus the matching loopback,
        /// and succeeds only if every bind succeeds; the defaults cover IPv4 only.
        /// </summary>
        private bool ListenAnyPort(int port, TransportType transportType, bool includeIPv4 = true, bool includeIPv6 = false)
        {
            List<IPAddress> localIpAddresses = NetworkAddressHelper.GetLocalAddresses(includeIPv4, includeIPv6);
            if (includeIPv4)
            {
                localIpAddresses.Add(IPAddress.Loopback);
            }
            if (includeIPv6)
            {
                localIpAddresses.Add(IPAddress.IPv6Loopback);
            }

            bool portSuccessfullyListened = true;
            foreach (IPAddress localIpAddress in localIpAddresses)
            {
                RegisterTransportFactory(localIpAddress, transportType);

                var result = _sipTransportLayer.ListenPort(localIpAddress.ToString(), port, transportType);
                if (result)
                {
                    _listenPortConfigContainer.TryAddAnyAddressPort(port, transportType);
                }
                // Example: with two IPv4 interfaces plus loopback there are three binds; if the
                // second fails, the other two stay listening and recorded, but the method returns
                // false and the configurator is not updated.
                portSuccessfullyListened = portSuccessfullyListened && result;
            }

            if (portSuccessfullyListened == true)
                UpdateListenPortConfig();

            return portSuccessfullyListened;
        }

        private void UpdateListenPortConfig()
        {
            // A direct cast, so an IConfigurator that is not a Configurator throws
            // InvalidCastException here.
            Configurator configurator = (Configurator)_config;
            List<Endpoint> portList = new List<Endpoint>();

            // One could have used a LINQ query instead
            foreach (var transportTypeAndLocalAddressAndPortList in _listenPortContainer.Collection)
            {
                TransportType transportType = transportTypeAndLocalAddressAndPortList.Key.TransportType;
                string localAddress = transportTypeAndLocalAddressAndPortList.Key.LocalAddress;

                foreach (var port in transportTypeAndLocalAddressAndPortList.Value)
                {
                    portList.Add(new Endpoint(localAddress, transportType, port));
                }
            }

            // Replaces the configurator's whole endpoint list instead of appending to it.
            configurator.ListenedEndpoints = portList;
        }

        private void RegisterTransportFactory(IPAddress localAddress, TransportType transportType)
        {
            RegisterTransportFactory(localAddress.ToString(), transportType);
        }

        private void RegisterTransportFactory(String localAddress, TransportType transportType)
        {
            _transportFactoryManager.AddTransportFactory(localAddress, transportType);
        }

        private bool UnsubscribeListenedPorts()
        {
            return _sipTransportLayer.UnsubscribeListenPorts();
        }

        private void CloseTransport()
        {
            _sipTransportLayer.CloseTransports();
        }

        private static string CheckLocalAddress(string localAddress)
        {
            // Get all available local IP addresses

            List<IPAddress> localIpAddresses = NetworkAddressHelper.GetLocalAddresses(includeIPv4: true, includeIPv6: true);
            localIpAddresses.Add(IPAddress.Loopback);
            localIpAddresses.Add(IPAddress.IPv6Loopback);

            if (localAddress == null)
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);

            // Remove whitespaces
            localAddress = localAddress.Trim();
            if (String.IsNullOrEmpty(localAddress))
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);

            // Listening on all interfaces
            if (localAddress == "0.0.0.0")
                return localAddress;

            // Up to three resolution attempts with no delay between them; the loop exits at the
            // first endpoint that is not null.
            int repeatResolve = 3;
            IPEndPoint resolvedEndPoint = null;
            while (repeatResolve-- > 0)
            {
                resolvedEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, waitForResolving2sec: false);
                if (resolvedEndPoint != null)
                {
                    break;
                }
            }

            if (resolvedEndPoint == null)
            {
                throw new VoIPException(10000, "Invalid local address." + localAddress, null);
            }
            String resolvedLocalAddress = resolvedEndPoint.Address.ToString();



            // The match is by string form, so the resolved address must equal a local or loopback
            // address text exactly.
            if (localIpAddresses.Any(localIP => localIP.ToString() == resolvedLocalAddress) == false)
                throw new VoIPException(10000, "Invalid local address. " + resolvedLocalAddress, null);

            return resolvedLocalAddress;
        }

        /// <summary>
        /// Tears down in a fixed order: the subclass hook, active sessions, keepalive, registrar
        /// entries, listen subscriptions and transports, the transport remover, stored
        /// registrations, the extension container and the recorded listen ports.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_started == false)
                    return;

                // OnStop runs first, while sessions, registrations and transports still exist, so
                // an override can still use them.
                _startStopRunning = true;
                OnStop();
                _startStopRunning = false;

                foreach (ISession session in _callManager.SessionContainer.ActiveSessions)
                    session.Close();

                stopKeepAliveService();
                // Each registered SIP extension is unregistered through the registrar before the
                // transports it was reached over are closed.
                foreach (ISIPExtension sipExtension in _sipExtensionContainer.GetAllExtensions())
                    _registrar.UnregisterExtension(sipExtension, false);

                UnsubscribeListenedPorts();
                _sipTransportLayer.CloseTransports();
                _sipTransportRemover.Reset();
                _sipExtensionContainer.ClearExtensionRegistrations();

                clearExtension();

                _listenPortConfigContainer.Clear();

                // The flag is cleared only after teardown ends, so callbacks on other threads
                // still see a started PBX until then.
                _started = false;
            }
        }

        protected virtual void OnStop()
        {
        }

        private void createCallManager()
        {
            _callManager = DependencyGraph.Resolve<ICallManager>();
        }

        private void createExtensionContainer()
        {
            _extensionContainer = DependencyGraph.Resolve<IExtensionContainer>();
        }

        private void clearExtension()
        {
            _extensionContainer.Clear();
        }

        /// <summary>
        /// Removing before adding makes a re-registration replace the earlier entry for the
        /// extension, and every registration is accepted with OK.
        /// </summary>
        protected virtual RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            _extensionContainer.TryRemoveExtension(extension);
            _extensionContainer.TryAddExtension(extension);
            return new RegisterResult(RegisterStatus.OK);
        }

        /// <summary>
        /// Runs only for extensions the container holds, because the explicit wrapper checks
        /// Contains before calling it.
        /// </summary>
        protected virtual void OnUnregisterReceived(ISIPExtension extension)
        {
            _extensionContainer.TryRemoveSIPExtension(extension);
        }

        protected virtual void OnRegisterTimedOut(ISIPExtension extension)
        {
            _extensionContainer.TryRemoveSIPExtension(extension);
        }

        /// <summary>
        /// Delivers the message to the extension found by recipient ID; an unknown recipient still
        /// gets an empty result, so the sender sees no difference.
        /// </summary>
        protected virtual SIPInstantMessageResult OnMessageReceived(Message message)
        {
            String userID = message.GetRecipientID();
            IExtensionBase extension = _extensionContainer.GetExtension(userID);
            if (extension == null)
            {
                return new SIPInstantMessageResult();
            }

            extension.OnMessageReceived(message);
            return new SIPInstantMessageResult();
        }

        protected virtual void OnCallRequestReceived(ISessionCall call)
        {
            _callManager.RouteCall(call);
        }

        /// <summary>
        /// Mid-dialog INFO requests skip authentication; every other request must be authenticated.
        /// </summary>
        protected virtual bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (requestAuthInfo.RequestMethod == "INFO" && requestAuthInfo.IsMidDialogRequest)
            {
                return false;
            }
            return true;
        }

        protected virtual bool OnAuthenticationRequired(ISIPClientExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (requestAuthInfo.RequestMethod == "INFO" && requestAuthInfo.IsMidDialogRequest)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The default accepts every authentication request without checking credentials.
        /// </summary>
        protected virtual AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            return new AuthenticationResult(true);
        }


        void IPBXBase.OnSIPMessageReceived(SIPMessageInfo sipMessage, String userName, Endpoint remoteEndpoint)
        {
            if (_started == false)
                return;
            OnSIPMessageReceived(sipMessage, userName, remoteEndpoint);
        }

        void IPBXBase.OnSIPMessageSent(SIPMessageInfo sipMessage, String userName, Endpoint remoteEndpoint)
        {
            if (_started == false)
                return;
            OnSIPMessageSent(sipMessage, userName, remoteEndpoint);
        }

        bool IPBXBase.OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            // While stopped, the callbacks answer with fixed defaults: authentication is required,
            // OnAuthenticationRequest returns null, and registrations get ServiceUnavailable.
            if (_started == false)
                return true;
            return OnAuthenticationRequired(extension, requestAuthInfo);
        }

        bool IPBXBase.OnAuthenticationRequired(ISIPClientExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (_started == false)
                return true;
            return OnAuthenticationRequired(extension, requestAuthInfo);
        }

        AuthenticationResult IPBXBase.OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (_started == false)
                return null;
            return OnAuthenticationRequest(extension, requestAuthInfo);
        }

        RegisterResult IPBXBase.OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            if (_started == false)
                return new RegisterResult(RegisterStatus.ServiceUnavailable);
            return OnRegisterReceived(extension, from, expires);
        }

        void IPBXBase.OnUnregisterReceived(ISIPExtension extension)
        {
            if (_started == false)
                return;
            // An unregister for an extension the container does not hold is ignored.
            if (_extensionContainer.Contains(extension))
                OnUnregisterReceived(extension);
        }

        void IPBXBase.OnRegisterTimedOut(ISIPExtension extension)
        {
            if (_started == false)
                return;
            OnRegisterTimedOut(extension);
        }

        void IPBXBase.OnCallRequestReceived(ISessionCall call)
        {
            if (_started == false)
                return;
            // The license filter can drop a call by returning null, in which case no routing
            // happens.
            ISessionCall licensedCall = _licenseFilter.FilterIncomingCall(call);
            if (licensedCall != null)
            {
                OnCallRequestReceived(licensedCall);
            }
        }

        SIPInstantMessageResult IPBXBase.OnMessageReceived(Message message)
        {
            // This wrapper checks only for a null message and does not look at _started.
            if (message == null)
                return null;
            return OnMessageReceived(message);
        }

        private void createSipTransportLayer()
        {
            _sipTransportLayer = DependencyGraph.Resolve<ISIPTransportLayer>();
        }

        public void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            _sipTransportLayer.SetSIPMessageManipulator(manipulator);
        }

        public void SetSDPMessageManipulator(ISDPMessageManipulator manipulator)
        {
            _sipTransportLayer.SetSDPMessageManipulator(manipulator);
        }

        protected virtual void OnSIPMessageReceived(SIPMessageInfo sipMessage, String userName, Endpoint remoteEndpoint)
        {
        }

        protected virtual void OnSIPMessageSent(SIPMessageInfo sipMessage, String userName, Endpoint remoteEndpoint)
        {
        }

        private void createUALayer()
        {
            IUserAgentLayer uaLayer = DependencyGraph.Resolve<IUserAgentLayer>();
            // Puts the user agent layer in server mode before the other services are resolved.
            uaLayer.ServerMode = true;
        }

        /// <summary>
        /// The dependency container must be built before anything is resolved, which is why
        /// createDependencyGraph runs first; all fields are then filled from that container.
        /// </summary>
        public PBXBase(int minPort, int maxPort, String userAgent = null, AuthenticationScheme authScheme = AuthenticationScheme.DigestMD5)
        {
            PBXLogSources.RegisterLogCodes();
            _sync = new Object();

            createDependencyGraph(minPort, maxPort, userAgent, authScheme);

            createUALayer();


            _config = DependencyGraph.Resolve<IConfigurator>();
            createExtensionContainer();
            createSipTransportLayer();
            createCallManager();

            _sipExtensionContainer =
                DependencyGraph.Resolve<ISIPExtensionRegisterContainer>();
            _registrar = DependencyGraph.Resolve<IRegistrar>();


            _listenPortContainer = DependencyGraph.Resolve<ListenPortContainer>();
            _transportFactoryManager = DependencyGraph.Resolve<TransportFactoryManager>();
            _listenPortConfigContainer = DependencyGraph.Resolve<ListenPortConfigContainer>();

            _sipTransportRemover = DependencyGraph.Resolve<IServerTransportRemover>();

            _licenseFilter = DependencyGraph.Resolve<IPBXLicenseFilter>();
            _notifierUA = DependencyGraph.Resolve<INotifySenderUA>();
            _authManager = DependencyGraph.Resolve<AuthManagerUAS>();

            // The keepalive service is resolved here so Start and Stop can use it without a null
            // check.
            createKeepAliveService();


        }

        private void createDependencyGraph(int minPort, int maxPort, String userAgent, AuthenticationScheme authScheme)
        {
            // When no user agent is given, a default is built from the SDK version string.
            String defaultDisplayName = "OzekiPBX session";
            if (String.IsNullOrEmpty(userAgent))
            {
                userAgent = "Cisco-SIPGateway/IOS-" + VersionHelper.GetSDKVersionString();
            }
            PBXDependencyGraph pbxDependencyGraph = new PBXDependencyGraph(this);
            DependencyContainer dependencyGraph =
                pbxDependencyGraph.
                    CreateDependencyContainer(minPort, maxPort, userAgent, defaultDisplayName, authScheme);

            DependencyGraph = dependencyGraph;
            // The new container is also handed to ContainerChecker.
            ContainerChecker.SetContainer(DependencyGraph);
        }

        /// <summary>
        /// A public field, assigned once during construction; every Resolve call in this class goes
        /// through it.
        /// </summary>
        public DependencyContainer DependencyGraph;

        /// <summary>
        /// Throws unless the PBX has been started, even though the container exists from
        /// construction onward.
        /// </summary>
        protected T GetService<T>() where T : class
        {
            if (_started == false)
            {
                throw new Exception("You must start the server first!");
            }

            return DependencyGraph.Resolve<T>();
        }
    }
}
