/*
 * Builds local calls. Outgoing calls come from dial parameters with an optional call ID. Incoming
 * calls come either from dial parameters or from an existing SIP call with an SRTP mode, with a
 * flag for sending ringing.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;

    public interface ILocalCallFactory
    {
        AbstractLocalCall CreateOutgoingCall(DialParameters dialParams, IExtensionBase owner, string callID = null);

        AbstractLocalCall CreateIncomingCall(DialParameters dialParams, IExtensionBase owner, bool sendRinging);

        AbstractLocalCall CreateIncomingCall(SIPCall call, IExtensionBase owner, SRTPMode srtpMode, bool sendRinging);
    }
}
