/*
 * Overrides the hook that adds softphone-specific services to a container built by
 * CommonDependencyGraph. Each registration is a factory lambda. Factories that capture the
 * container can resolve their own dependencies from it when they are created.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class SoftphoneDependencyGraph : CommonDependencyGraph
    {
        protected override void RegisterSpecificObjects(DependencyContainer container)
        {
            container.AddDependency<PhoneLineContainer>(() => { return new PhoneLineContainer(); }, true);
            container.AddDependency<IPhoneLineFactory>(() => { return new SoftPhoneLineFactory(container); }, true);
            container.AddDependency<ClientSessionContainer>(() => { return new ClientSessionContainer(); }, true);
            // InviteUserAgent is also registered below as the IIncomingCallManager, using
            // container.Resolve<InviteUserAgent> as its factory. Both lookups therefore come from
            // this one registration.
            container.AddDependency<InviteUserAgent>(() => { return new InviteUserAgent(container); }, true);
            container.AddDependency<ISoftphoneCallFactory>(() => { return new SoftphoneCallFactory(container); }, true);
            container.AddDependency<IAuthManagerUAS>(() => { return new SoftphoneAuthManagerUAS(); }, true);

            //IncomingCallManager
            container.AddDependency<IIncomingCallManager>(container.Resolve<InviteUserAgent>, true);
            container.AddDependency<ISIPMessageLogger>(() => { return new SoftphoneSIPMessageLogger(); }, true);
        }
    }
}
