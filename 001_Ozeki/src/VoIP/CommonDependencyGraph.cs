/*
 * Builds a fresh DependencyContainer on each call and fills it in a fixed sequence: network and
 * NAT services, SIP messaging and layers, the client and server sides of each method, media and
 * SDP services, then call factories. Each registration is a factory lambda that captures the
 * container, so a service reaches its own dependencies through the container instead of through
 * the order of these lines. After the derived graph's registrations, ConnectSIPStack resolves the
 * SIP stack, registers the header and method extension factories and attaches each client and
 * server extension that ResolveAll returns. The port range, user agent name, SDP session name and
 * challenge scheme each reach only the one service that takes them.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Builds the dependency container of the SIP stack shared by the PBX and the softphone:
    /// transports, transaction, dialog and user agent layers, message factory and parser, the
    /// user agent extensions, authentication, media and call factories. A derived graph adds its
    /// own services in RegisterSpecificObjects; then the stack is wired and every service built.
    /// </summary>
    public abstract class CommonDependencyGraph
    {
        /// <summary>
        /// How many challenges one request may get before the client gives up.
        /// </summary>
        private const int MaxAuthRetries = 3;

        /// <summary>
        /// The constructor sets nothing, so a graph instance holds no state and can build several
        /// containers.
        /// </summary>
        public CommonDependencyGraph()
        {
        }

        /// <summary>
        /// Every service is a singleton of the returned container. The user agent name goes into
        /// the SIP messages, the session name into the SDP, and the scheme is used for the
        /// challenges this side sends.
        /// </summary>
        public DependencyContainer CreateDependencyContainer(int minPort, int maxPort, string userAgent, string sessionName, AuthenticationScheme authScheme)
        {
            // A new container per call means two calls give two separate stacks whose singletons
            // are not shared.
            var container = new DependencyContainer();

            // The registration groups run in this order, with the derived services after them, so
            // every registration exists before ConnectSIPStack starts building services.
            RegisterNetworkObjects(container, minPort, maxPort);
            // userAgent goes only to MessageFactory and authScheme only to DigestScheme.
            RegisterSIPObjects(container, userAgent, authScheme);
            RegisterUserAgents(container);
            // sessionName goes only to MediaDescriptionFactory.
            RegisterMediaObjects(container, sessionName);
            RegisterCallObjects(container);

            // The derived services are added after every common one and before ConnectSIPStack, so
            // its ResolveAll loops also find the derived graph's client and server extensions.
            RegisterSpecificObjects(container);

            // Connecting must come last: ResolveAll builds services, and a service registered
            // after this call would miss being hooked into the stack.
            ConnectSIPStack(container);

            return container;
        }

        /// <summary>
        /// Adds the services of the PBX or the softphone.
        /// </summary>
        protected abstract void RegisterSpecificObjects(DependencyContainer container);

        private void RegisterNetworkObjects(DependencyContainer container, int minPort, int maxPort)
        {
            container.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            // NatTransportContainer is registered under its class, and the next line serves
            // INatTransportFactory by resolving that same singleton through a method group, so
            // both names give one object.
            container.AddDependency<NatTransportContainer>(() => new NatTransportContainer(container), true);
            container.AddDependency<INatTransportFactory>(container.Resolve<NatTransportContainer>, true);
            // TransportFactoryManager is the only service that gets minPort and maxPort.
            container.AddDependency<TransportFactoryManager>(() => new TransportFactoryManager(container, minPort, maxPort), true);
            container.AddDependency<ListenPortContainer>(() => new ListenPortContainer(), true);
            container.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(container), true);
            container.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(container), true);
            container.AddDependency<INatManager>(() => new NatManager(container), true);
            container.AddDependency<IPublicAddressResolver>(() => new PublicAddressResolver(container), true);
            container.AddDependency<NetworkChangeHandler>(() => new NetworkChangeHandler(container), true);
            container.AddDependency<VoIPNetworkChangeHandler>(() => new VoIPNetworkChangeHandler(container), true);
            // MediaChannelFactory receives the ITransportFactoryContainer singleton, resolved when
            // this factory runs, instead of the container itself.
            container.AddDependency<IMediaChannelFactory>(() => new MediaChannelFactory(container.Resolve<ITransportFactoryContainer>()), true);
        }

        private void RegisterSIPObjects(DependencyContainer container, string userAgent, AuthenticationScheme authScheme)
        {
            container.AddDependency<IIDFactory>(() => new SIPIDFactory(), true);
            container.AddDependency<ICredentialFactory>(() => new CredentialFactory(), true);
            // The scheme chosen here is the one this side uses when it challenges incoming
            // requests.
            container.AddDependency<IDigestScheme>(() => new DigestScheme(authScheme), true);
            container.AddDependency<MessageFactory>(() => new MessageFactory(container, userAgent), true);
            container.AddDependency<ISIPParser>(() => new SIP3261ParserEx(), true);
            container.AddDependency<ISIPMessageValidator>(() => new SIPMessageValidator(), true);
            container.AddDependency<SIPDepacketizerFactory>(() => new SIPDepacketizerFactory(container), true);
            container.AddDependency<SIPDepacketizerContainer>(() => new SIPDepacketizerContainer(container), true);
            container.AddDependency<SIPMessageSDPParser>(() => new SIPMessageSDPParser(container), true);

            container.AddDependency<ISIPTransportContainer>(() => new SIPTransportContainer(), true);
            container.AddDependency<ISIPTransportSelector>(() => new SIPTransportSelector(container), true);
            container.AddDependency<ISIPTransportLayer>(() => new SIPTransportLayer(container), true);
            container.AddDependency<ITransactionContainer>(() => new TransactionContainer(), true);
            container.AddDependency<ITransactionLayer>(() => new TransactionLayer(container), true);
            container.AddDependency<IDialogContainer>(() => new DialogContainer(), true);
            container.AddDependency<IDialogLayer>(() => new DialogLayer(container), true);
            // IDialogMessageHelper is the dialog layer singleton itself, not a second object, so
            // both names share the dialog state.
            container.AddDependency<IDialogMessageHelper>(container.Resolve<IDialogLayer>, true);
            container.AddDependency<IUserAgentLayer>(() => new UserAgentLayer(container), true);
            // SIPStack is resolved first in ConnectSIPStack, which builds it from this
            // registration.
            container.AddDependency<SIPStack>(() => new SIPStack(container), true);
            container.AddDependency<IServerTransportRemover>(() => new ServerTransportRemover(container), true);

            container.AddDependency<RequestContentBuffer>(() => new RequestContentBuffer(), true);
            container.AddDependency<UAInstanceContainer>(() => new UAInstanceContainer(), true);
            container.AddDependency<SIPCallContainer>(() => new SIPCallContainer(), true);
            container.AddDependency<CallHelper>(() => new CallHelper(container), true);
            container.AddDependency<GeneralErrorHandler>(() => new GeneralErrorHandler(container), true);
            container.AddDependency<CallErrorHandler>(() => new CallErrorHandler(container), true);
            // One AuthRetriesContainer per container holds the retry limit of MaxAuthRetries,
            // which is 3.
            container.AddDependency<AuthRetriesContainer>(() => new AuthRetriesContainer(MaxAuthRetries), true);
            container.AddDependency<AuthManagerUAC>(() => new AuthManagerUAC(container), true);
            container.AddDependency<IConfigurator>(() => new Configurator(container), true);
        }

        /// <summary>
        /// The client and server sides of each method. The client sides are also served under
        /// their sender interfaces.
        /// </summary>
        private void RegisterUserAgents(DependencyContainer container)
        {
            // Most client sides are registered only under their sender interface and are resolved
            // through it; InstantMessageUAC is registered under its class as well.
            container.AddDependency<IAckSenderUA>(() => new AckUAC(container), true);
            container.AddDependency<AckUAS>(() => new AckUAS(container), true);
            container.AddDependency<IByeSenderUA>(() => new ByeUAC(container), true);
            container.AddDependency<ByeUAS>(() => new ByeUAS(container), true);
            container.AddDependency<ICancelSenderUA>(() => new CancelUAC(container), true);
            container.AddDependency<CancelUAS>(() => new CancelUAS(container), true);
            container.AddDependency<IInfoSenderUA>(() => new InfoUAC(container), true);
            container.AddDependency<InfoUAS>(() => new InfoUAS(container), true);
            container.AddDependency<InstantMessageUAC>(() => new InstantMessageUAC(container), true);
            // The instant message sender interface resolves the InstantMessageUAC singleton above,
            // so code using either name gets the same object.
            container.AddDependency<IInstantMessageSenderUA>(container.Resolve<InstantMessageUAC>, true);
            container.AddDependency<InstantMessageUAS>(() => new InstantMessageUAS(container), true);
            container.AddDependency<IInviteSenderUA>(() => new InviteUAC(container), true);
            container.AddDependency<InviteUAS>(() => new InviteUAS(container), true);
            // This extension is registered like the user agents, but ConnectSIPStack attaches it
            // to InviteUAS by hand.
            container.AddDependency<ReplacesInviteUserAgentExtension>(() => new ReplacesInviteUserAgentExtension(container), true);
            container.AddDependency<INotifySenderUA>(() => new NotifyUAC(container), true);
            container.AddDependency<NotifyUAS>(() => new NotifyUAS(container), true);
            container.AddDependency<IOptionsSenderUA>(() => new OptionsUAC(container), true);
            container.AddDependency<OptionsUAS>(() => new OptionsUAS(container), true);
            container.AddDependency<IReferSenderUA>(() => new ReferUAC(container), true);
            container.AddDependency<ReferUAS>(() => new ReferUAS(container), true);
            // REGISTER gets only a client side in this graph.
            container.AddDependency<IRegisterSenderUA>(() => new RegisterUAC(container), true);
            container.AddDependency<ISubscribeSenderUA>(() => new SubscribeUAC(container), true);
            container.AddDependency<SubscribeUAS>(() => new SubscribeUAS(container), true);
            container.AddDependency<InDialogRequestRouter>(() => new InDialogRequestRouter(container), true);

            container.AddDependency<ISubscriptionManager>(() => new SubscriptionManager(container), true);
            container.AddDependency<SubscriptionContainer>(() => new SubscriptionContainer(), true);
            container.AddDependency<NotifierContainer>(() => new NotifierContainer(), true);
            // The PBX replaces this default controller with its own.
            container.AddDependency<ISubscriptionController>(() => new SubscriptionControllerImp(container), true);
        }

        private void RegisterMediaObjects(DependencyContainer container, string sessionName)
        {
            container.AddDependency<ICodecFactoryManager>(() => new CodecFactoryManager(), true);
            container.AddDependency<ISRTPCryptoSuiteFactory>(() => new SRTPCryptoSuiteFactory(), true);
            container.AddDependency<ISDPCodecDescriptionFactory>(() => new CodecDescriptionFactory(container), true);
            container.AddDependency<IMediaDescriptionFactory>(() => new MediaDescriptionFactory(container, sessionName), true);
            container.AddDependency<IMediaChannelInfoFactory>(() => new MediaChannelInfoFactory(container), true);
            container.AddDependency<ISDPFactory>(() => new SDPFactory(container), true);
            container.AddDependency<ISDPParser>(() => new SDPParserEx(), true);
            container.AddDependency<IMediaSessionFactory>(() => new MediaSessionFactory(container), true);
        }

        private void RegisterCallObjects(DependencyContainer container)
        {
            container.AddDependency<ISIPClientFactory>(() => new SIPClientFactory(container), true);
            container.AddDependency<ISIPCallFactory>(() => new SIPCallFactory(container), true);
            container.AddDependency<ILocalCallFactory>(() => new LocalCallFactory(container), true);
        }

        /// <summary>
        /// Links the layers, teaches the parser, the message factory and the dialog layer the
        /// extension headers and methods, and hands every client and server extension to the user
        /// agent layer. ResolveAll builds every registered service, so the user agents of the
        /// derived graph (call, registrar, subscription handlers) hook into the stack here too.
        /// </summary>
        private void ConnectSIPStack(DependencyContainer container)
        {
            // Resolving SIPStack here builds the stack singleton; every extension and user agent
            // registration below goes to this one instance.
            SIPStack sipStack = container.Resolve<SIPStack>();

            // Ten extension factories are registered; only SubscribeNotifyExtensionFactory takes
            // the container, and the others are built without dependencies.
            sipStack.RegisterExtension(new DiversionExtensionFactory());
            sipStack.RegisterExtension(new InfoMethodExtensionFactory());
            sipStack.RegisterExtension(new MessageMethodExtensionFactory());
            sipStack.RegisterExtension(new RFC3325ExtensionFactory());
            sipStack.RegisterExtension(new ReasonExtensionFactory());
            sipStack.RegisterExtension(new ReferMethodExtensionFactory());
            sipStack.RegisterExtension(new ReferredByExtensionFactory());
            sipStack.RegisterExtension(new ReplaceExtensionFactory());
            sipStack.RegisterExtension(new TargetDialogExtensionFactory());
            sipStack.RegisterExtension(new SubscribeNotifyExtensionFactory(container));

            // Every service that ResolveAll returns as an IUACExtension is registered, those of
            // the derived graph included.
            foreach (IUACExtension uacExtension in container.ResolveAll<IUACExtension>())
            {
                sipStack.RegisterUACExtension(uacExtension);
            }

            // The same holds for server extensions: any IUASExtension that ResolveAll returns is
            // registered.
            foreach (IUASExtension uasExtension in container.ResolveAll<IUASExtension>())
            {
                sipStack.RegisterUASExtension(uasExtension);
            }

            // The Replaces extension is attached to the InviteUAS singleton rather than to the
            // stack, and only here, after InviteUAS has been built.
            container.Resolve<InviteUAS>().RegisterInviteUserAgentExtension(container.Resolve<ReplacesInviteUserAgentExtension>());
        }
    }
}
