/*
 * Starts signaling between the two calls of a session and builds the INVITE that sends a blind
 * transfer to its new callee.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class SessionStarter
    {
        public static void Start(ISessionCall caller, ISessionCall callee)
        {
            // A caller still in Created state is started itself. Otherwise, the INVITE it received
            // is forwarded to the callee.
            if (caller.CallState == CallState.Created)
                caller.Start();
            else
                callee.Invite.SendInitialInvite(caller.Invite.IncomingInviteArgs);
        }

        public static void StartBlindTransfer(ISessionCall caller, ISessionCall callee, MediaDescription offer)
        {
            // The INVITE carries a fixed call ID with CSeq 1, together with the caller's SIP info
            // and dial info.
            var inviteArgs = new InviteArgs(caller.Owner.ExtensionID)
            {
                CallID = "blindtransfer",
                CSeq = 1,
                MediaDescription = offer,
                OtherPartySIPInfo = caller.GetSIPInfo(),
                DialInfo = caller.DialInfo.ToInternalDialInfo()
            };
            callee.Invite.SendInitialInvite(inviteArgs);
        }
    }
}
