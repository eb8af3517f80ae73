/*
 * Server-side call creation: a factory builds incoming SIPCalls from pending and confirmed dialog
 * IDs and INVITE headers, and outgoing ones from dial info. A setter assigns an owning extension
 * and returns a bool.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface ISIPCallFactory
    {
        SIPCall CreateIncomingCall(IExtensionBase owner, PendingDialogID pDialogID, DialogID dialogID, SIPCallBasicInfo basicInfo, InviteHeaders headers);
        SIPCall CreateOutgoingCall(IExtensionBase owner, SIPCallBasicInfo basicInfo, DialInfo dialInfo);
    }

    public interface ISIPCallOwnerSetter
    {
        bool SetOwner(ISIPExtension extension);
    }
}
