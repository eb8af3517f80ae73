/*
 * Bundles the call factory, session container and relay call container handed to a CallSession. It
 * also carries a scheduler which, unlike the others, can be set after construction from within the
 * assembly.
 */
namespace Ozeki.VoIP
{
    public class SessionDependencies
    {
        internal IPBXLocalCallFactory PBXCallFactory { get; private set; }
        internal ISessionContainerPbx SessionContainer { get; private set; }
        internal RelayPBXCallContainer RelayCallContainer { get; private set; }
        internal ISessionTaskScheduler Scheduler { get; set; }

        public SessionDependencies(IPBXLocalCallFactory pbxCallFactory, ISessionContainerPbx sessionContainer, RelayPBXCallContainer relayCallContainer)
        {
            PBXCallFactory = pbxCallFactory;
            SessionContainer = sessionContainer;
            RelayCallContainer = relayCallContainer;
        }
    }
}
