/*
 * Creates PBX calls. Server-side calls are delegated to the local call factory, while outgoing SIP
 * calls are built here with fresh dialog identifiers and passed through the license filter. All
 * collaborators are resolved from the dependency container once, in the constructor.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class PBXCallFactory : IPBXCallFactory, IPBXOutgoingCallFactory
    {
        private IPBXLocalCallFactory _pbxLocalCallFactory;
        private IPBXLicenseFilter _pbxLicenseFilter;
        private IIDFactory _idFactory;
        private DependencyContainer _dependencyContainer;

        public PBXCallFactory(DependencyContainer container)
        {
            _pbxLicenseFilter = container.Resolve<IPBXLicenseFilter>();
            _idFactory = container.Resolve<IIDFactory>();
            _pbxLocalCallFactory = container.Resolve<IPBXLocalCallFactory>();
            _dependencyContainer = container;
        }

        public IPBXCall CreateServerCall(IExtensionBase extension, string dialedNumber)
        {
            // Wraps the dialed number in DialParameters and takes the same path as the overload
            // below.
            return CreateServerCall(extension, new DialParameters(dialedNumber));
        }

        public IPBXCall CreateServerCall(IExtensionBase extension, DialParameters dialParams)
        {
            // Server calls from this factory go through the local factory's incoming server call
            // path.
            return _pbxLocalCallFactory.CreateIncomingServerCall(extension, dialParams);
        }

        public IPBXSessionCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParams)
        {
            // Passes false so that no ringing is sent.
            return _pbxLocalCallFactory.CreateOutgoingServerCall(extension, dialParams, false);
        }

        public ISessionCall CreateOutgoingSIPCall(IPBXSIPClient extension, DialParameters dialParams)
        {
            // A new call ID and From tag are generated for every outgoing SIP call; they seed both
            // the basic info and the pending dialog ID.
            string callID = _idFactory.CreateCallID();
            string fromTag = _idFactory.CreateFromTag();

            SIPCallBasicInfo callBasicInfo = new SIPCallBasicInfo();
            callBasicInfo.CallID = callID;
            callBasicInfo.IsIncoming = false;
            callBasicInfo.Owner = extension;

            PendingDialogID pendingDialogID = new PendingDialogID(callID, fromTag, null);

            PBXSIPCall call = new PBXSIPCall(extension, pendingDialogID, callBasicInfo, dialParams.DialInfo, _dependencyContainer);
            // The caller receives whatever the license filter returns, which need not be the call
            // built above.
            return _pbxLicenseFilter.FilterOutgoingCall(call, dialParams);
        }
    }
}
