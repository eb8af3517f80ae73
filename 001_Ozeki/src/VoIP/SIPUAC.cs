using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The client user agent of one phone line (SIP account): its transport, registration,
    /// OPTIONS, instant messages, keep-alive and subscriptions. Requests from the network reach it
    /// when its source identifier recognizes them.
    /// </summary>
    public class SIPUAC : UserAgentInstance, ISIPUAC
    {
        private readonly TransportManager _transport;
        private readonly OptionsManager _options;
        private readonly InstantMessageManager _instantMessaging;
        private readonly AbstractRegisterManager _register;
        private readonly KeepAliveManager _keepAlive;

        public SIPUAC(SIPUACInstanceInfo instanceInfo, SIPClientNetworkInfo networkInfo, PhoneLineConfiguration config, DependencyContainer container)
            : base(instanceInfo, config)
        {
            Config = config;
            SourceIdentifier = new DefaultSourceIdentifier();

            var baseArgs = new SIPUAManagerBaseArgs(this, CSequencer, Logger, container);

            _transport = new TransportManager(baseArgs, networkInfo, config);

            _options = new OptionsManager(baseArgs);
            OwnContainer.AddDependency<IOptionsReceiver>(() => _options, true);

            _instantMessaging = new InstantMessageManager(baseArgs);
            OwnContainer.AddDependency<IInstantMessageReceiver>(() => _instantMessaging, true);

            // A line that needs no registration (a direct IP line) only renews its transport.
            _register = config.SIPAccount.RegistrationRequired ? (AbstractRegisterManager)new RegisterManager(baseArgs, config, _transport) : new NoRegisterManager(baseArgs, _transport);
            OwnContainer.AddDependency<IRegisterReceiver>(() => (IRegisterReceiver)_register, true);

            _keepAlive = new KeepAliveManager(baseArgs, config, _register, _options);
            Subscribe = new SubscribeManager(baseArgs);
        }

        public ISIPClientConfiguration Config { get; private set; }
        public ITransportManager Transport { get { return _transport; } }
        public IRegisterManager Register { get { return _register; } }
        public IOptionsManager Options { get { return _options; } }
        public IInstantMessageManager InstantMessaging { get { return _instantMessaging; } }
        public IKeepAliveManager KeepAliveManager { get { return _keepAlive; } }
        public ISubscribeManager Subscribe { get; private set; }
        public ISourceIdentifier SourceIdentifier { get; set; }

        /// <summary>
        /// A request is this line's when it comes over the line's transport and the source
        /// identifier accepts it.
        /// </summary>
        public override bool Recognize(Request req)
        {
            if (InstanceInfo.Transport == null || SourceIdentifier == null)
                return false;
            return SourceIdentifier.Identify(InstanceInfo, ExSIPRequestInfo.FromRequest(req));
        }

        /// <summary>
        /// The dialed address, or the dialed number at the account's domain.
        /// </summary>
        public override SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            if (dialInfo.SIPDialed != null)
                return dialInfo.SIPDialed;
            return new SIPAddress(dialInfo.Dialed, InstanceInfo.Identity.Address);
        }

        /// <summary>
        /// Stops the keep-alive and the registration refresh and releases the transport before
        /// Closed is raised.
        /// </summary>
        public override void Close()
        {
            _keepAlive.Close();
            _register.Close();
            _options.Close();
            _instantMessaging.Close();
            _transport.Close();
            base.Close();
        }
    }
}
