/*
 * Resolves its collaborators once from the dependency container and forwards each request to one
 * of them, keeping no state beyond those references. Outgoing calls pass through CreateCall, which
 * needs the line to be an AbstractPhoneLine and wraps the factory's call in a ProtectedPhoneCall.
 * Incoming calls from the incoming call manager are wrapped the same way and raised again as this
 * object's IncomingCall. Close detaches that handler first, then disposes the lines and closes the
 * transports.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The softphone on the services of its dependency container: lines come from the line
    /// factory, calls from the softphone call factory, incoming calls from the invite user agent,
    /// codec and video settings from the configurator.
    /// </summary>
    internal class NewSoftphone : ISoftPhone
    {
        /// <summary>
        /// All eight fields are resolved in the constructor and never reassigned, so every member
        /// works on the same shared services.
        /// </summary>
        private readonly IPhoneLineFactory _lineFactory;
        private readonly ISoftphoneCallFactory _callFactory;
        private readonly PhoneLineContainer _lineContainer;
        private readonly IConfigurator _configurator;
        private readonly ISIPTransportLayer _sipTransportLayer;
        private readonly TransportFactoryManager _transportFactoryManager;
        private readonly INatManager _natManager;
        private readonly IIncomingCallManager _incomingCallManager;

        public NewSoftphone(DependencyContainer container)
        {
            _lineFactory = container.Resolve<IPhoneLineFactory>();
            _callFactory = container.Resolve<ISoftphoneCallFactory>();
            _lineContainer = container.Resolve<PhoneLineContainer>();
            _configurator = container.Resolve<IConfigurator>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _transportFactoryManager = container.Resolve<TransportFactoryManager>();
            _natManager = container.Resolve<INatManager>();
            _incomingCallManager = container.Resolve<IIncomingCallManager>();
            // From here until Close detaches it, each incoming call reported by the manager is
            // raised again by this object.
            _incomingCallManager.IncomingCall += IncomingCallManager_IncomingCall;
        }

        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;

        private void IncomingCallManager_IncomingCall(object sender, IncomingCallEventArgs e)
        {
            // Copying the delegate to a local means an unsubscribe from another thread cannot
            // leave it null between the check and the call.
            var handler = IncomingCall;
            if (handler != null)
                handler(this, new VoIPEventArgs<IPhoneCall>(new ProtectedPhoneCall(e.Line, e.Call)));
        }

        /// <summary>
        /// Releases every line and closes the SIP transports.
        /// </summary>
        public void Close()
        {
            // The handler is detached before the lines are disposed, so no incoming call is passed
            // on during shutdown.
            _incomingCallManager.IncomingCall -= IncomingCallManager_IncomingCall;
            // The lines are copied into a new list because disposing a line can take it out of the
            // container, which would change the collection while it is being enumerated.
            foreach (AbstractPhoneLine line in new List<AbstractPhoneLine>(_lineContainer.PhoneLines))
                line.Dispose();
            _sipTransportLayer.CloseTransports();
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, string dial)
        {
            // The dial string becomes a DialParameters, and the call is built the same way as in
            // the other overload.
            return CreateCallObject(line, new DialParameters(dial));
        }

        /// <summary>
        /// The call goes to the line's server. Null when the call cannot be made.
        /// </summary>
        public IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParams)
        {
            // Passes no remote address and port 0; only the direct IP path supplies an address and
            // port.
            return CreateCall(line, dialParams, null, 0);
        }

        /// <summary>
        /// The remote address is "host" or "host:port"; the port defaults to the line's transport
        /// default.
        /// </summary>
        public IPhoneCall CreateDirectIPCallObject(IPhoneLine iline, DirectIPDialParameters dialParams, string remoteAddress)
        {
            // With "hostA" and a transport whose default port is 5060, the split gives ("hostA",
            // 5060); with "hostA:5080" the given port 5080 is kept.
            int defaultPort = iline.Config.TransportType.GetDefaultPort();
            OzTuple<string, int> hostPort = IPHelper.SplitAddress(remoteAddress, defaultPort);
            return CreateCall(iline, dialParams, hostPort.Item1, hostPort.Item2);
        }

        private IPhoneCall CreateCall(IPhoneLine line, DialParameters dialParams, string remoteAddress, int remotePort)
        {
            // Any line not derived from AbstractPhoneLine yields null here rather than an
            // exception.
            AbstractPhoneLine phoneLine = line as AbstractPhoneLine;
            if (phoneLine == null)
                return null;

            // A null from the factory is passed on as null; otherwise the call is wrapped together
            // with the line exactly as the caller passed it.
            AbstractLocalCall call = _callFactory.CreateOutgoingPhoneCall(phoneLine, dialParams, remoteAddress, remotePort);
            if (call == null)
                return null;

            return new ProtectedPhoneCall(line, call);
        }

        public IPhoneLine CreatePhoneLine(SIPAccount sipAccount)
        {
            // The account is turned into a line configuration, and the other overload builds the
            // line.
            return CreatePhoneLine(new PhoneLineConfiguration(sipAccount));
        }

        public IPhoneLine CreatePhoneLine(PhoneLineConfiguration config)
        {
            return _lineFactory.CreatePhoneLine(config);
        }

        /// <summary>
        /// The line listens on its local address and port, where the peer's requests arrive.
        /// </summary>
        public IPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config)
        {
            // The local port is opened before the line is created, so a listener is already in
            // place when the line exists.
            _sipTransportLayer.ListenPort(config.LocalAddress, config.LocalPort, config.TransportType);
            return _lineFactory.CreateDirectIPPhoneLine(config);
        }

        /// <summary>
        /// Unlike CreateCall, this cast is not checked: a line not derived from AbstractPhoneLine
        /// throws InvalidCastException here, and the same holds for UnregisterPhoneLine.
        /// </summary>
        public void RegisterPhoneLine(IPhoneLine phoneLine)
        {
            ((AbstractPhoneLine)phoneLine).Register();
        }

        public void UnregisterPhoneLine(IPhoneLine phoneLine)
        {
            ((AbstractPhoneLine)phoneLine).Unregister();
        }

        public void EnableServerNameValidation(bool validate = true)
        {
            _transportFactoryManager.EnableServerNameValidation(validate);
        }

        /// <summary>
        /// Uses the STUN server of the configured NAT settings.
        /// </summary>
        public void BeginNatDiscovery(string localAddress, NatDiscoveryCallback callback)
        {
            // When no NAT configuration is set, a null STUN server address is passed on to the NAT
            // manager.
            NatConfiguration natConfiguration = _configurator.NatConfiguration;
            BeginNatDiscovery(localAddress, natConfiguration != null ? natConfiguration.StunServerAddress : null, callback);
        }

        public void BeginNatDiscovery(string localAddress, string stunServerAddress, NatDiscoveryCallback callback)
        {
            _natManager.BeginDiscover(localAddress, stunServerAddress, callback);
        }

        /// <summary>
        /// Reads and writes go straight to the configurator; this class keeps no copy of the value.
        /// </summary>
        public VideoQuality VideoEncoderQuality
        {
            get { return _configurator.VideoEncoderQuality; }
            set { _configurator.VideoEncoderQuality = value; }
        }

        public IEnumerable<CodecInfo> Codecs
        {
            get { return _configurator.Codecs; }
        }

        public void EnableCodec(int payloadType)
        {
            _configurator.EnableCodec(payloadType);
        }

        /// <summary>
        /// The enum is cast to its int payload type, so both overloads reach the same configurator
        /// call.
        /// </summary>
        public void EnableCodec(CodecPayloadType payloadType)
        {
            _configurator.EnableCodec((int)payloadType);
        }

        public void DisableCodec(int payloadType)
        {
            _configurator.DisableCodec(payloadType);
        }

        public void DisableCodec(CodecPayloadType payloadType)
        {
            _configurator.DisableCodec((int)payloadType);
        }

        public void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            // Manipulators are set on the shared transport layer, not on a single line.
            _sipTransportLayer.SetSIPMessageManipulator(manipulator);
        }

        public void SetSDPMessageManipulator(ISDPMessageManipulator manipulator)
        {
            _sipTransportLayer.SetSDPMessageManipulator(manipulator);
        }

        /// <summary>
        /// The range of the local ports the transports take.
        /// </summary>
        public void SetPortRange(int min, int max)
        {
            // min and max are passed to the factory manager without any checks here.
            _transportFactoryManager.SetPortRange(min, max);
        }
    }
}
