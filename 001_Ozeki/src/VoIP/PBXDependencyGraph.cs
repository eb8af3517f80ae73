/*
 * Registers the PBX-side services into a dependency container as factories, each passing true as
 * the last argument. Concrete types are registered with their own factories, and many interface
 * entries point at them through container.Resolve, so both names lead to what the concrete entry
 * yields. Several defaults can be replaced through public static delegates that the create helpers
 * consult. The license filter is built eagerly at the end, so its three dependencies must already
 * be registered by then.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class PBXDependencyGraph : CommonDependencyGraph
    {
        /// <summary>
        /// The IPBXBase registration returns this same object.
        /// </summary>
        public PBXDependencyGraph(IPBXBase pbxBase)
        {
            _pbxBase = pbxBase;
        }

        protected override void RegisterSpecificObjects(DependencyContainer container)
        {
            // Services that take the container in their constructor receive the one being filled
            // here, so they can reach the other registrations through it.
            container.AddDependency<ListenPortConfigContainer>(() => new ListenPortConfigContainer(), true);
            container.AddDependency<PBXNetworkChangeHandler>(() => new PBXNetworkChangeHandler(container), true);
            container.AddDependency<AuthContainerUAS>(() => new AuthContainerUAS(container), true);
            container.AddDependency<IAuthManagerUAS>(() => new AuthManagerUAS(container), true);
            // The helper method itself is the factory, so the static override delegate is read
            // each time that factory runs, not at registration.
            container.AddDependency<ISessionContainerPbx>(createSessionContainer, true);
            container.AddDependency<SessionFactory>(() => new SessionFactory(container), true);
            container.AddDependency<RelayPBXCallContainer>(() => new RelayPBXCallContainer(), true);
            container.AddDependency<SessionCallContainer>(() => new SessionCallContainer(), true);
            container.AddDependency<IPBXLocalCallFactory>(() => new PBXLocalCallFactory(container), true);
            container.AddDependency<ICallManagerExtensions>(() => new CallManagerExtensions(), true);
            container.AddDependency<IRoutingContainer>(() => new RoutingContainer(container), true);
            container.AddDependency<RoutingHistory>(() => new RoutingHistory(), true);
            container.AddDependency<IPBXOutgoingCallFactory>(() => new PBXCallFactory(container), true);
            container.AddDependency<ISIPExtensionRegisterContainer>(() => createSIPExtensionRegisterContainer(), true);
            container.AddDependency<SIPExtensionIdentifier>(() => new SIPExtensionIdentifier(container), true);
            container.AddDependency<SIPExtensionKeepaliveService>(() => new SIPExtensionKeepaliveService(container), true);
            container.AddDependency<SIPTrunkContainer>(() => new SIPTrunkContainer(), true);
            container.AddDependency<NotifierService>(() => new NotifierService(container), true);
            container.AddDependency<PublicAddressContainer>(() => new PublicAddressContainer(container), true);
            // Inserted between the other registrations; the IPBXCallFactory entry inside it
            // resolves IPBXOutgoingCallFactory, which is registered above.
            RegisterPBXServices(container);
            container.AddDependency<PBXInviteUserAgent>(() => new PBXInviteUserAgent(container), true);
            // AuthManagerUAS gets its own factory here. IAuthenticator below resolves through
            // IAuthManagerUAS, not through this entry.
            container.AddDependency<AuthManagerUAS>(() => new AuthManagerUAS(container), true);
            container.AddDependency<NewRegistrarUserAgent>(() => new NewRegistrarUserAgent(container), true);
            container.AddDependency<SubscriptionController>(() => new SubscriptionController(container), true);
            container.AddDependency<SIPBackupManager>(() => createSIPBackupManagerInstance(container), true);
            container.AddDependency<ISIPMessageLogger>(() => new SIPMessageLoggerUA(container), true);
            container.AddDependency<IPBXBase>(() => _pbxBase, true);
            // A method group, not a call, so nothing is resolved until IAuthenticator is
            // requested. Because of this, these alias entries do not depend on registration order.
            container.AddDependency<IAuthenticator>(container.Resolve<IAuthManagerUAS>, true);
            container.AddDependency<ISIPBackupService>(container.Resolve<SIPBackupManager>, true);
            container.AddDependency<IBindingsContainer>(container.Resolve<ISIPExtensionRegisterContainer>, true);
            container.AddDependency<INotifierService>(container.Resolve<NotifierService>, true);
            container.AddOrUpdateDependency<ISubscriptionController>(container.Resolve<SubscriptionController>, true);
            container.AddDependency<ISessionContainer>(container.Resolve<ISessionContainerPbx>, true);
            container.AddDependency<IRegistrar>(container.Resolve<NewRegistrarUserAgent>, true);
            container.AddDependency<CallLimitConfigurator>(() => new CallLimitConfigurator(), true);
            container.AddDependency<ICallLimitConfigurator>(() => container.Resolve<CallLimitConfigurator>(), true);

            // Unlike the lambdas above, these three Resolve calls run immediately. The filter is
            // created once during registration, and the next entry always returns that one object.
            var llicenseFilter = new PBXLicenseFilter(container.Resolve<IPBXLocalCallFactory>(),
                container.Resolve<CallLimitConfigurator>(),
                container.Resolve<SessionFactory>());

            container.AddDependency<IPBXLicenseFilter>(() => llicenseFilter, true);
        }

        /// <summary>
        /// Holds the registrations whose defaults can be swapped through the static delegates.
        /// ICallContainer resolves to the SessionCallContainer registered earlier.
        /// </summary>
        private void RegisterPBXServices(DependencyContainer container)
        {
            container.AddDependency<ICallManager>(() => createCallManagerInstance(container), true);
            container.AddDependency<IPBXCallFactory>(container.Resolve<IPBXOutgoingCallFactory>, true);
            container.AddDependency<IExtensionContainer>(() => createExtensionContainer(), true);
            // ISessionFactory creates its own SessionFactory rather than resolving the
            // SessionFactory entry, which is the one passed to PBXLicenseFilter.
            container.AddDependency<ISessionFactory>(() => new SessionFactory(container), true);
            container.AddDependency<IExtensionFactory>(() => createExtensionFactoryInstance(container), true);
            container.AddDependency<ICallContainer>(container.Resolve<SessionCallContainer>, true);
        }

        #region Instance constructor

        /// <summary>
        /// When an override is set, its result is cast with as, so an object of another type yields
        /// null instead of throwing. Without an override, the built-in type is created.
        /// </summary>
        private ISessionContainerPbx createSessionContainer()
        {
            if (SessionContainerConstructor != null)
            {
                return SessionContainerConstructor.Invoke() as ISessionContainerPbx;
            }

            return new SessionContainer();
        }

        private ISIPExtensionRegisterContainer createSIPExtensionRegisterContainer()
        {
            if (SIPExtensionRegisterContainerConstructor != null)
            {
                return SIPExtensionRegisterContainerConstructor.Invoke() as ISIPExtensionRegisterContainer;
            }

            return new SIPExtensionRegisterContainer();
        }

        private IExtensionContainer createExtensionContainer()
        {
            if (ExtensionContainerConstructor != null)
            {
                return ExtensionContainerConstructor.Invoke() as IExtensionContainer;
            }

            return new ExtensionContainer();
        }

        private ICallManager createCallManagerInstance(DependencyContainer container)
        {
            if (CallManagerConstructor != null)
            {
                // The container is passed to the override just as it is to the default
                // constructor.
                return CallManagerConstructor.Invoke(container) as ICallManager;
            }

            return new CallManager(container);
        }

        private IExtensionFactory createExtensionFactoryInstance(DependencyContainer container)
        {
            if (ExtensionFactoryConstructor != null)
            {
                return ExtensionFactoryConstructor.Invoke(container) as IExtensionFactory;
            }

            return new ExtensionManager(container);
        }

        private SIPBackupManager createSIPBackupManagerInstance(DependencyContainer container)
        {
            if (SipBackupManagerConstructor != null)
            {
                return SipBackupManagerConstructor.Invoke(container) as SIPBackupManager;
            }

            return new SIPBackupManager(container);
        }
        #endregion

        #region Instance constructors

        /// <summary>
        /// These are static, so they are shared by every graph instance. Setting one changes what
        /// the matching factory builds the next time it runs.
        /// </summary>
        public static DependencyGraphInstanceConstructorType SessionContainerConstructor;
        public static DependencyGraphInstanceConstructorType SIPExtensionRegisterContainerConstructor;
        public static DependencyGraphInstanceConstructorType ExtensionContainerConstructor;

        public static DependencyGraphInstanceConstructorWithContainerType CallManagerConstructor;
        public static DependencyGraphInstanceConstructorWithContainerType ExtensionFactoryConstructor;
        public static DependencyGraphInstanceConstructorWithContainerType SipBackupManagerConstructor;
        private IPBXBase _pbxBase;
        #endregion
    }
}
