/*
 * Fills a DependencyContainer with the PBX's services. Six public static constructor delegates let
 * a host replace the default session container, extension register container, extension container,
 * call manager, extension factory and SIP backup manager. When a delegate is null, the default
 * type is built instead. Most registrations are lambdas or method groups that the container
 * invokes only on lookup. Several interfaces are registered by pointing them at another
 * registration's Resolve, so the interface yields whatever that registration yields. The license
 * filter is the exception: it is built during registration by resolving its three dependencies
 * immediately.
 */
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public class PBXDependencyGraph : CommonDependencyGraph
    {
        /// <summary>
        /// Static, so a replacement constructor applies to every graph instance and must be
        /// assigned before RegisterSpecificObjects runs.
        /// </summary>
        public static DependencyGraphInstanceConstructorType SessionContainerConstructor;
        public static DependencyGraphInstanceConstructorType SIPExtensionRegisterContainerConstructor;
        public static DependencyGraphInstanceConstructorType ExtensionContainerConstructor;
        public static DependencyGraphInstanceConstructorWithContainerType CallManagerConstructor;
        public static DependencyGraphInstanceConstructorWithContainerType ExtensionFactoryConstructor;
        public static DependencyGraphInstanceConstructorWithContainerType SipBackupManagerConstructor;

        private IPBXBase _pbxBase;

        private ISessionContainerPbx createSessionContainer()
        {
            if (SessionContainerConstructor != null)
            {
                // The `as` cast yields null instead of throwing when the delegate returns an
                // object that does not implement ISessionContainerPbx; the same holds in the other
                // create methods.
                return SessionContainerConstructor() as ISessionContainerPbx;
            }
            else
            {
                return new SessionContainer();
            }
        }

        private ISIPExtensionRegisterContainer createSIPExtensionRegisterContainer()
        {
            if (SIPExtensionRegisterContainerConstructor != null)
            {
                return SIPExtensionRegisterContainerConstructor() as ISIPExtensionRegisterContainer;
            }
            else
            {
                return new SIPExtensionRegisterContainer();
            }
        }

        private IExtensionContainer createExtensionContainer()
        {
            if (ExtensionContainerConstructor != null)
            {
                return ExtensionContainerConstructor() as IExtensionContainer;
            }
            else
            {
                return new ExtensionContainer();
            }
        }

        private ICallManager createCallManagerInstance(DependencyContainer container)
        {
            if (CallManagerConstructor != null)
            {
                return CallManagerConstructor(container) as ICallManager;
            }
            return new CallManager(container);
        }

        private IExtensionFactory createExtensionFactoryInstance(DependencyContainer container)
        {
            if (ExtensionFactoryConstructor != null)
            {
                return ExtensionFactoryConstructor(container) as IExtensionFactory;
            }
            else
            {
                return new ExtensionManager(container);
            }
        }

        /// <summary>
        /// The cast targets the concrete SIPBackupManager class, so a replacement must return that
        /// type or a subclass, or the result is null.
        /// </summary>
        private SIPBackupManager createSIPBackupManagerInstance(DependencyContainer container)
        {
            if (SipBackupManagerConstructor != null)
            {
                return SipBackupManagerConstructor(container) as SIPBackupManager;
            }
            else
            {
                return new SIPBackupManager(container);
            }
        }

        public PBXDependencyGraph(IPBXBase pbxBase)
            : base()
        {
            // Kept only to be handed out through the IPBXBase registration in
            // RegisterSpecificObjects.
            _pbxBase = pbxBase;
        }

        protected override void RegisterSpecificObjects(DependencyContainer container)
        {
            // Register common dependencies
            container.AddDependency<ListenPortConfigContainer>(() => new ListenPortConfigContainer());

            container.AddDependency<PBXNetworkChangeHandler>(() => { return new PBXNetworkChangeHandler(container); });
            container.AddDependency<AuthContainerUAS>(() => new AuthContainerUAS(container));
            // The same AuthManagerUAS type is registered again under its concrete type by a
            // separate factory further down; the two registrations do not share a lambda.
            container.AddDependency<IAuthManagerUAS>(() => new AuthManagerUAS(container));

            container.AddDependency<ISessionContainerPbx>(createSessionContainer);
            container.AddDependency<SessionFactory>(() => new SessionFactory(container));
            container.AddDependency<RelayPBXCallContainer>(() => new RelayPBXCallContainer());
            container.AddDependency<SessionCallContainer>(() => new SessionCallContainer());
            container.AddDependency<IPBXLocalCallFactory>(() => new PBXLocalCallFactory(container));

            container.AddDependency<ICallManagerExtensions>(() => new CallManagerExtensions());
            container.AddDependency<IRoutingContainer>(() => new RoutingContainer(container));
            container.AddDependency<RoutingHistory>(() => new RoutingHistory());
            container.AddDependency<IPBXOutgoingCallFactory>(() => new PBXCallFactory(container));

            container.AddDependency<ISIPExtensionRegisterContainer>(createSIPExtensionRegisterContainer);

            container.AddDependency<SIPExtensionIdentifier>(() => { return new SIPExtensionIdentifier(container); });
            container.AddDependency<SIPExtensionKeepaliveService>(() => { return new SIPExtensionKeepaliveService(container); });

            container.AddDependency<SIPTrunkContainer>(() => { return new SIPTrunkContainer(); });

            container.AddDependency<NotifierService>(() => { return new NotifierService(container); });

            container.AddDependency<PublicAddressContainer>(() => new PublicAddressContainer(container));

            // Placed here, but its forwarding registrations pass Resolve as a delegate, so the
            // targets they name only need to exist by the time those interfaces are looked up.
            RegisterPBXServices(container);

            container.AddDependency<PBXInviteUserAgent>(() => new PBXInviteUserAgent(container));

            container.AddDependency<AuthManagerUAS>(() => new AuthManagerUAS(container));
            container.AddDependency<NewRegistrarUserAgent>(() => new NewRegistrarUserAgent(container));

            container.AddDependency<IConfigurator>(() => { return new Configurator(container); });
            container.AddDependency<SubscriptionController>(() => { return new SubscriptionController(container); });

            container.AddDependency<SIPBackupManager>(() => { return createSIPBackupManagerInstance(container); });

            container.AddDependency<ISIPMessageLogger>(() => new SIPMessageLoggerUA(container));

            // Returns the PBX object passed to the constructor, so SIPMessageLoggerUA and other
            // services resolving IPBXBase reach that instance.
            container.AddDependency<IPBXBase>(() => { return _pbxBase; });


            // Passed as a method group, not called, so IAuthManagerUAS is resolved each time
            // IAuthenticator is looked up.
            container.AddDependency<IAuthenticator>(container.Resolve<IAuthManagerUAS>);


            container.AddDependency<ISIPBackupService>(container.Resolve<SIPBackupManager>);
            container.AddDependency<IBindingsContainer>(container.Resolve<ISIPExtensionRegisterContainer>
                );
            container.AddDependency<INotifierService>(container.Resolve<NotifierService>);
            // AddOrUpdateDependency replaces any ISubscriptionController registration already in
            // the container instead of adding a second one.
            container.AddOrUpdateDependency<ISubscriptionController>(container.Resolve<SubscriptionController>
                );
            // ISessionContainer forwards to ISessionContainerPbx, so a replaced session container
            // serves both interfaces.
            container.AddDependency<ISessionContainer>(container.Resolve<ISessionContainerPbx>);
            container.AddDependency<IRegistrar>(container.Resolve<NewRegistrarUserAgent>);
            //PBX lic filter    

            container.AddDependency<CallLimitConfigurator>(() => new CallLimitConfigurator());
            // ICallLimitConfigurator forwards to the concrete CallLimitConfigurator registration,
            // so the license filter below and interface users resolve through the same
            // registration.
            container.AddDependency<ICallLimitConfigurator>(() => container.Resolve<CallLimitConfigurator>());
            // Unlike the registrations above, these three Resolve calls run now, so
            // IPBXLocalCallFactory, CallLimitConfigurator and SessionFactory, and anything their
            // constructors resolve, must already be registered at this point.
            PBXLicenseFilter llicenseFilter = new PBXLicenseFilter(container.Resolve<IPBXLocalCallFactory>(), container.Resolve<CallLimitConfigurator>(), container.Resolve<SessionFactory>());
            // The lambda closes over the single filter built above, so every lookup of
            // IPBXLicenseFilter returns that same object.
            container.AddDependency<IPBXLicenseFilter>(() => llicenseFilter);

        }

        /// <summary>
        /// Registers the call manager, extension container and extension factory through the
        /// overridable create methods, plus session-factory and call-container interfaces.
        /// </summary>
        private void RegisterPBXServices(DependencyContainer container)
        {
            container.AddDependency<ICallManager>(() => { return createCallManagerInstance(container); });
            // IPBXCallFactory forwards to the IPBXOutgoingCallFactory registration, which builds a
            // PBXCallFactory.
            container.AddDependency<IPBXCallFactory>(container.Resolve<IPBXOutgoingCallFactory>);
            container.AddDependency<IExtensionContainer>(() => { return createExtensionContainer(); });

            container.AddDependency<ISessionFactory>(() => { return new SessionFactory(container); });
            container.AddDependency<IExtensionFactory>(() => { return createExtensionFactoryInstance(container); });
            // ICallContainer forwards to the SessionCallContainer registration made earlier.
            container.AddDependency<ICallContainer>(container.Resolve<SessionCallContainer>);

        }
    }
}
