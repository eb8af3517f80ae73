/*
 * Handles offer/answer for a call this side starts with an outgoing INVITE. Normally the local
 * offer goes in the INVITE and the remote answer arrives in the final response. If the INVITE
 * carries no description, the remote offer arrives in the response and the local answer is taken
 * from the ACK.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class OutgoingInviteOfferAnswerState : OfferAnswerState
    {
        public override bool Invite(MediaDescription mediaDescription, CallState currentCallState)
        {
            // Only the first INVITE carrying a description is kept; later ones return false.
            if (LocalMediaDescription != null)
                return false;

            LocalMediaDescription = mediaDescription;
            // A non-null description in the INVITE is a local offer. A null one leaves
            // `LocalOffer` false, so the remote-offer rule applies.
            if (mediaDescription != null)
                LocalOffer = true;
            InviteMediaDescription = mediaDescription;

            SetCallState(currentCallState);

            return true;
        }

        public override HoldStateParams Response(int statusCode, MediaDescription mediaDescription)
        {
            if (RemoteMediaDescription != null)
                return null;

            // Provisional responses (status below 200) leave the state unchanged and return null.
            if (statusCode < 200)
                return null;

            RemoteMediaDescription = mediaDescription;

            return GetHoldState();
        }

        public override HoldStateParams ACK(MediaDescription mediaDescription)
        {
            if (LocalMediaDescription != null && RemoteMediaDescription != null)
                return null;

            // Here the ACK's description supplies the local answer, used after an offerless
            // INVITE.
            if (LocalMediaDescription == null)
                LocalMediaDescription = mediaDescription;

            return GetHoldState();
        }
    }
}
