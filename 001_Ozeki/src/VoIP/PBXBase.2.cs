/*
 * Runs a SIP PBX server. The constructor builds a dependency container and resolves every
 * collaborator from it. SetListenPort binds transports, and Start and Stop toggle the _started
 * flag under one lock. Incoming protocol events arrive through the explicit IPBXBase members.
 * While the server is stopped, these drop the events or answer them with defaults; otherwise they
 * pass them to protected virtual hooks that subclasses override. The default hooks keep the
 * extension container in step with registrations and route calls through the call manager. Stop
 * tears everything down in a fixed order so Start can run again, and Reinitialize reuses Stop
 * before changing the port range.
 */
using Ozeki.Media;
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class PBXBase : IPBXBase
    {
        IExtensionContainer _extensionContainer;
        ISIPTransportLayer _sipTransportLayer;
        SIPExtensionKeepaliveService _keepaliveService;
        /// <summary>
        /// Built in the constructor; every other collaborator is resolved from it, so it must exist
        /// before any of them.
        /// </summary>
        public DependencyContainer DependencyGraph;
        /// <summary>
        /// Set by Start and cleared at the very end of Stop; the explicit IPBXBase handlers and
        /// GetService check it.
        /// </summary>
        bool _started;
        /// <summary>
        /// True only while OnStart or OnStop runs, which lets those hooks call SetListenPort even
        /// though _started is set.
        /// </summary>
        bool _startStopRunning;
        /// <summary>
        /// Guards Start, Stop, SetListenPort and Reinitialize; Monitor locks are re-entrant, so
        /// Reinitialize can call Stop while already holding it.
        /// </summary>
        private object _sync;
        private ICallManager _callManager;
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

        //=============================================
        // Stop

        public void Stop()
        {
            lock (_sync)
            {
                if (!_started)
                    return;

                // OnStop runs first, while sessions, registrations and transports are still
                // intact, and with _startStopRunning set so it may still change listen ports.
                _startStopRunning = true;

                OnStop();

                _startStopRunning = false;

                // Active sessions are closed before the keepalive service, registrations and
                // transports are torn down.
                foreach (var session in _callManager.SessionContainer.ActiveSessions)
                    session.Close();

                stopKeepAliveService();

                // Each registered extension is unregistered. The remaining steps unbind ports,
                // close transports, reset the remover and clear registration, extension and
                // port-config state, so a later Start begins empty.
                foreach (var ext in _sipExtensionContainer.GetAllExtensions())
                {
                    _registrar.UnregisterExtension(ext, false);
                }

                UnsubscribeListenedPorts();
                _sipTransportLayer.CloseTransports();
                _sipTransportRemover.Reset();
                _sipExtensionContainer.ClearExtensionRegistrations();
                clearExtension();
                _listenPortConfigContainer.Clear();

                // Cleared last, so the IPBXBase handlers keep passing events to the hooks until
                // the whole teardown has run.
                _started = false;
            }
        }

        protected virtual void OnStop()
        {
        }

        private void createExtensionContainer()
        {
            _extensionContainer = DependencyGraph.Resolve<IExtensionContainer>();
        }

        private void clearExtension()
        {
            _extensionContainer.Clear();
        }


        //=============================================
        // Register Event

        protected virtual RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            // Removing before adding means a repeated REGISTER from the same extension replaces
            // its stored entry; every registration is accepted with OK.
            _extensionContainer.TryRemoveExtension(extension);
            _extensionContainer.TryAddExtension(extension);
            return new RegisterResult(RegisterStatus.OK);
        }

        protected virtual void OnUnregisterReceived(ISIPExtension extension)
        {
            _extensionContainer.TryRemoveSIPExtension(extension);
        }

        protected virtual void OnRegisterTimedOut(ISIPExtension extension)
        {
            _extensionContainer.TryRemoveSIPExtension(extension);
        }

        protected virtual SIPInstantMessageResult OnMessageReceived(Message message)
        {
            // The recipient ID is looked up directly in the extension container; an unknown
            // recipient gets the same empty result as a delivered message.
            string to = message.GetRecipientID();

            /* Check for the destination extension, circumventing RegisterContainer voodoo */
            IExtensionBase sipExtension = _extensionContainer.GetExtension(to);
            if (sipExtension == null)
                return new SIPInstantMessageResult();

            sipExtension.OnMessageReceived(message);
            return new SIPInstantMessageResult();
        }

        protected virtual void OnCallRequestReceived(ISessionCall call)
        {
            _callManager.RouteCall(call);
        }

        protected virtual bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            // Mid-dialog INFO requests skip authentication; every other request requires it.
            if (requestAuthInfo.RequestMethod == "INFO" && requestAuthInfo.IsMidDialogRequest)
                return false;

            return true;
        }

        protected virtual bool OnAuthenticationRequired(ISIPClientExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            // Same rule as the server-extension overload: only mid-dialog INFO is exempt.
            if (requestAuthInfo.RequestMethod == "INFO" && requestAuthInfo.IsMidDialogRequest)
                return false;

            return true;
        }

        protected virtual AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            // The default accepts every authentication request; subclasses override this to decide
            // otherwise.
            return new AuthenticationResult(true);
        }

        private void createUALayer()
        {
            var uaLayer = DependencyGraph.Resolve<IUserAgentLayer>();
            // Puts the user-agent layer into server mode; the instance is not kept, only
            // configured through the container.
            uaLayer.ServerMode = true;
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

        /// <summary>
        /// Empty hooks, called for each SIP message received or sent while the server is started.
        /// </summary>
        protected virtual void OnSIPMessageReceived(SIPMessageInfo sipMessage, string userName, Endpoint remoteEndpoint)
        {
        }

        protected virtual void OnSIPMessageSent(SIPMessageInfo sipMessage, string userName, Endpoint remoteEndpoint)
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

        //=============================================
        // Init 

        public PBXBase(int minPort, int maxPort, string userAgent = null, AuthenticationScheme authScheme = AuthenticationScheme.DigestMD5)
        {
            // Order matters: the dependency container must exist before anything is resolved from
            // it, and the user-agent layer is switched to server mode before the other services
            // are resolved.
            PBXLogSources.RegisterLogCodes();

            _sync = new object();

            createDependencyGraph(minPort, maxPort, userAgent, authScheme);
            createUALayer();

            _config = DependencyGraph.Resolve<IConfigurator>();
            createExtensionContainer();
            createSipTransportLayer();
            createCallManager();

            _sipExtensionContainer = DependencyGraph.Resolve<ISIPExtensionRegisterContainer>();
            _registrar = DependencyGraph.Resolve<IRegistrar>();
            _listenPortContainer = DependencyGraph.Resolve<ListenPortContainer>();
            _transportFactoryManager = DependencyGraph.Resolve<TransportFactoryManager>();
            _listenPortConfigContainer = DependencyGraph.Resolve<ListenPortConfigContainer>();
            _sipTransportRemover = DependencyGraph.Resolve<IServerTransportRemover>();
            _licenseFilter = DependencyGraph.Resolve<IPBXLicenseFilter>();
            _notifierUA = DependencyGraph.Resolve<INotifySenderUA>();
            _authManager = DependencyGraph.Resolve<AuthManagerUAS>();
            // The keepalive service is only resolved here; Start starts it and Stop stops it.
            createKeepAliveService();
        }

        private void createDependencyGraph(int minPort, int maxPort, string userAgent, AuthenticationScheme authScheme)
        {
            // The container receives this session name and, when userAgent is null or empty, a
            // default user-agent string ending in the SDK version.
            const string sessionName = "OzekiPBX session";

            //add default user agent if empty
            if (String.IsNullOrEmpty(userAgent))
                userAgent = "Cisco-SIPGateway/IOS-" + VersionHelper.GetSDKVersionString();

            var dependencyGraph = new PBXDependencyGraph(this);
            var container = dependencyGraph.CreateDependencyContainer(minPort, maxPort, userAgent, sessionName, authScheme);

            DependencyGraph = container;
            // The same container is also registered with ContainerChecker.
            ContainerChecker.SetContainer(DependencyGraph);
        }

        protected T GetService<T>() where T : class
        {
            // Services are handed out only while started; before Start or after Stop this throws.
            if (!_started)
            {
                throw new Exception("You must start the server first!");
            }
            return DependencyGraph.Resolve<T>();
        }

        public bool SetListenPort(string localAddress, int port, TransportType transportType)
        {
            lock (_sync)
            {
                // Listen ports may change only while stopped, or from inside OnStart or OnStop,
                // where _startStopRunning is set.
                if (_started && !_startStopRunning)
                {
                    throw new Exception("PBX must be stopped to set listen port!");
                }

                if (localAddress == null || localAddress.Trim() == "0.0.0.0")
                {
                    return ListenAnyPort(port, transportType);
                }
                
                // Throws VoIPException if the address cannot be resolved or is not one of this
                // host's addresses; a transport factory is then registered for the address before
                // binding.
                CheckLocalAddress(localAddress);
                RegisterTransportFactory(localAddress, transportType);

                // On a bind failure this returns false without recording the port; on success the
                // port is recorded and the configurator's endpoint list is rebuilt.
                if (!_sipTransportLayer.ListenPort(localAddress, port, transportType))
                {
                    return false;
                }
                
                _listenPortConfigContainer.TryAddPort(localAddress, port, transportType);
                UpdateListenPortConfig();
                return true;
            }
        }
        
        /// <summary>
        /// Binds the port on every address from NetworkAddressHelper plus loopback, and returns
        /// true only if every bind succeeds. With three addresses where one fails, the two that
        /// bound stay bound and recorded, the method returns false and the endpoint list is not
        /// rebuilt.
        /// </summary>
        private bool ListenAnyPort(int port, TransportType transportType)
        {
            var addressList = NetworkAddressHelper.GetAddressList();
            addressList.Add(System.Net.IPAddress.Loopback);
            bool listenSaccess = true;

            foreach (var address in addressList)
            {
                RegisterTransportFactory(address, transportType);
                bool listen = _sipTransportLayer.ListenPort(address.ToString(), port, transportType);
                if(listen)
                {
                    _listenPortConfigContainer.TryAddAnyAddressPort(port, transportType);
                }               
                listenSaccess = listenSaccess && listen;
            }
            
            if(listenSaccess)
            {
                
                UpdateListenPortConfig();
            }
            
            return listenSaccess;
        }

        private void UpdateListenPortConfig()
        {
            // Requires the resolved IConfigurator to be the concrete Configurator; any other
            // implementation makes this cast throw InvalidCastException.
            var config = (Configurator)_config;

            List<Endpoint> endpoints = new List<Endpoint>();

            // Flattens the listen-port container, which maps each local address and transport to
            // its ports, into one endpoint per port: a UDP key with ports 5060 and 5070 gives two
            // endpoints. The new list replaces the configured endpoints rather than extending
            // them.
            foreach (var key in _listenPortContainer.Collection)
            {
                var transportType = key.Key.TransportType;
                string localAddress = key.Key.LocalAddress;
                
                foreach(int port in key.Value)
                {
                    endpoints.Add(new Endpoint(localAddress, transportType, port));
                }
                
            }

            config.ListenedEndpoints = endpoints;
        }

        private void RegisterTransportFactory(System.Net.IPAddress localAddress, TransportType transportType)
        {
            RegisterTransportFactory(localAddress.ToString(), transportType);
        }

        private void RegisterTransportFactory(string localAddress, TransportType transportType)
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
            List<System.Net.IPAddress> localAddresses = NetworkAddressHelper.GetLocalAddresses();
            localAddresses.Add(System.Net.IPAddress.Loopback);

            if(localAddress == null)
            {
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);
            }
            
            localAddress = localAddress.Trim();

            if(string.IsNullOrEmpty(localAddress))
            {
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);
            }

            if (localAddress == "0.0.0.0")
                return localAddress;
            
            // Resolution is attempted up to three times (tryCount 3, 2, 1) before the address is
            // rejected.
            int tryCount = 3;
            System.Net.IPEndPoint resolved = null;
            while(tryCount-- > 0)
            {
                resolved = IPEndPointResolver.CreateIPEndPoint(localAddress);
                if (resolved != null)
                    break;
            }

            if (resolved == null)
            {
                throw new VoIPException(10000, "Invalid local address."+localAddress, null);
            }

            // The comparison is on string form, so the resolved address must match a local address
            // exactly as IPAddress.ToString prints it.
            string resolvedLocalAddress = resolved.Address.ToString();
            if (!localAddresses.Any(localIP => localIP.ToString() == resolvedLocalAddress))
            {
                throw new VoIPException(10000, "Invalid local address. "+resolvedLocalAddress, null);
            }

            return resolvedLocalAddress;
        }

        //-------------------------

        void IPBXBase.OnSIPMessageReceived(SIPMessageInfo sipMessage, string userName, Endpoint remoteEndpoint)
        {
            // The explicit IPBXBase handlers gate on _started, so subclass hooks see no events
            // while the server is stopped; OnMessageReceived is the exception.
            if (!_started) return;

            OnSIPMessageReceived(sipMessage, userName, remoteEndpoint);
        }

        void IPBXBase.OnSIPMessageSent(SIPMessageInfo sipMessage, string userName, Endpoint remoteEndpoint)
        {
            if (!_started) return;

            OnSIPMessageSent(sipMessage, userName, remoteEndpoint);
        }

        //=============================================

        bool IPBXBase.OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            // While stopped, authentication is always demanded, and OnAuthenticationRequest below
            // yields null rather than a result.
            if (!_started) return true;

            return OnAuthenticationRequired(extension, requestAuthInfo);
        }

        bool IPBXBase.OnAuthenticationRequired(ISIPClientExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (!_started) return true;

            return OnAuthenticationRequired(extension, requestAuthInfo);
        }

        AuthenticationResult IPBXBase.OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            if (!_started) return null;

            return OnAuthenticationRequest(extension, requestAuthInfo);
        }

        RegisterResult IPBXBase.OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            // Registrations that arrive while stopped are answered with ServiceUnavailable.
            if (!_started) return new RegisterResult(RegisterStatus.ServiceUnavailable);

            return OnRegisterReceived(extension, from, expires);
        }

        void IPBXBase.OnUnregisterReceived(ISIPExtension extension)
        {
            if (!_started) return;
            // The hook runs only for extensions the container already holds, so an unregister for
            // an unknown extension is ignored.
            if (_extensionContainer.Contains(extension))
            {
                OnUnregisterReceived(extension);
            }
        }

        void IPBXBase.OnRegisterTimedOut(ISIPExtension extension)
        {
            if (!_started) return;

            OnRegisterTimedOut(extension);
        }

        void IPBXBase.OnCallRequestReceived(ISessionCall call)
        {
            if (!_started) return;
            // The license filter may return a different call or null; a null result means the call
            // is not routed at all.
            var licincesedCall = _licenseFilter.FilterIncomingCall(call);
            if (licincesedCall != null)
                OnCallRequestReceived(licincesedCall);
        }

        SIPInstantMessageResult IPBXBase.OnMessageReceived(Message message)
        {
            // Not gated on _started, unlike the other handlers; a null message yields a null
            // result.
            if (message == null) return null;
            return OnMessageReceived(message);
        }

        //=============================================
        // Start

        public void Start()
        {
            lock (_sync)
            {
                if (_started)
                    return;

                // _started is set before OnStart runs, so events arriving during OnStart already
                // reach the hooks; a second Start returns at once.
                _started = true;
                _startStopRunning = true;

                // Keepalives begin before the OnStart hook runs.
                startKeepAliveService();
                
                OnStart();

                _startStopRunning = false;
            }
        }

        protected virtual void OnStart()
        {

        }
        
        private void createCallManager()
        {
            _callManager = DependencyGraph.Resolve<ICallManager>();
        }


        //=============================================
        // Other

        public void Reinitialize(int minPort, int maxPort)
        {
            // Resolved outside the lock; Stop re-enters the same lock, and the port range changes
            // only after everything has stopped. The server stays stopped afterwards.
            TransportFactoryManager factoryManager = DependencyGraph.Resolve<TransportFactoryManager>();
            lock (_sync)
            {
                Stop();
                factoryManager.Reinitialize(minPort,maxPort);
            }
        }
    }
}
