/*
 * Builds PBX calls on top of local calls, wrapping each inner call in a PBXLocalCall owned by the
 * given extension. The outgoing server call uses the local factory's incoming call, and the
 * incoming server call uses its outgoing call.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class PBXLocalCallFactory : IPBXLocalCallFactory
    {
        private ILocalCallFactory _localCallFactory;
        private IConfigurator _config;

        public PBXLocalCallFactory(DependencyContainer container)
        {
            _localCallFactory = container.Resolve<ILocalCallFactory>();
            _config = container.Resolve<IConfigurator>();
        }

        public IPBXSessionCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParams, bool sendRinging = false)
        {
            var innerCall = _localCallFactory.CreateIncomingCall(dialParams, extension, sendRinging);
            return new PBXLocalCall(extension, innerCall);
        }

        public IPBXSessionCall CreateIncomingServerCall(IExtensionBase extension, DialParameters dialParams)
        {
            // The configured SRTP mode is applied only when the dial parameters leave it unset,
            // and it is written to the object returned by Clone.
            var newParams = dialParams.Clone();
            if (!newParams.SRTPMode.HasValue) newParams.SRTPMode = _config.SRTPMode;
            var innerCall = _localCallFactory.CreateOutgoingCall(newParams, extension, null);
            return new PBXLocalCall(extension, innerCall);
        }
    }
}
