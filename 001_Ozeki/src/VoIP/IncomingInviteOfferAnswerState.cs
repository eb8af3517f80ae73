/*
 * Handles offer/answer for a call that arrives as an incoming INVITE. Normally the remote
 * description comes with the INVITE and the local answer with the final response. If the INVITE
 * carries no description, the local response makes the offer and the remote answer is taken from
 * the ACK.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class IncomingInviteOfferAnswerState : OfferAnswerState
    {
        public override bool Invite(MediaDescription mediaDescription, CallState currentCallState)
        {
            // A second INVITE is refused once a remote description is stored. After an offerless
            // INVITE the slot is still null, so a later Invite is accepted.
            if (RemoteMediaDescription != null)
                return false;

            RemoteMediaDescription = mediaDescription;
            // A null offer means the local side offers, so `GetHoldState` applies the local-offer
            // rule.
            if (mediaDescription == null)
                LocalOffer = true;
            InviteMediaDescription = mediaDescription;

            SetCallState(currentCallState);

            return true;
        }

        public override HoldStateParams Response(int statusCode, MediaDescription mediaDescription)
        {
            if (LocalMediaDescription != null)
                return null;

            // Provisional responses are ignored. For example, 180 returns null, while 200 stores
            // the description and computes the hold state.
            if (statusCode < 200)
                return null;

            LocalMediaDescription = mediaDescription;

            return GetHoldState();
        }

        public override HoldStateParams ACK(MediaDescription mediaDescription)
        {
            // When both sides are already known, the ACK adds nothing and yields null.
            if (LocalMediaDescription != null && RemoteMediaDescription != null)
                return null;

            if (RemoteMediaDescription == null)
                RemoteMediaDescription = mediaDescription;
            return GetHoldState();
        }
    }
}
