/*
 * Base for tracking one SIP offer/answer exchange. Subclasses store local and remote media
 * descriptions as Invite, Response and ACK arrive. `GetHoldState` yields a result only after both
 * descriptions are present. It takes the communication mode of each side's first media channel and
 * uses `LocalOffer` to choose between the local-offer and remote-offer rules. It also passes on
 * the call state captured at Invite.
 */
using Ozeki.Media;
using System.Linq;

namespace Ozeki.VoIP
{
    public abstract class OfferAnswerState
    {
        /// <summary>
        /// Call state recorded by `SetCallState` during Invite; `GetHoldState` passes it on to the
        /// helper.
        /// </summary>
        private CallState _callState;
        protected bool LocalOffer { get; set; }
        public MediaDescription InviteMediaDescription { get; protected set; }

        public abstract bool Invite(MediaDescription mediaDescription, CallState currentCallState);
        public abstract HoldStateParams Response(int statusCode, MediaDescription mediaDescription);
        public abstract HoldStateParams ACK(MediaDescription mediaDescription);


        protected MediaDescription LocalMediaDescription { get; set; }

        protected MediaDescription RemoteMediaDescription { get; set; }

        protected void SetCallState(CallState currentCallState)
        {
            _callState = currentCallState;
        }

        /// <summary>
        /// Returns null until both descriptions are set. A description with no media channels
        /// counts as SendReceive. For example, an empty local description against a remote first
        /// channel in some other mode passes SendReceive and that mode to the helper.
        /// </summary>
        internal HoldStateParams GetHoldState()
        {
            if (LocalMediaDescription == null)
                return null;
            if (RemoteMediaDescription == null)
                return null;

            var local = CommunicationMode.SendReceive;
            var localMediaChannel = LocalMediaDescription.MediaChannels.FirstOrDefault();
            if (localMediaChannel != null)
                local = localMediaChannel.CommunicationMode;


            var remote = CommunicationMode.SendReceive;
            var remoteMediaChannel = RemoteMediaDescription.MediaChannels.FirstOrDefault();
            if (remoteMediaChannel != null)
                remote = remoteMediaChannel.CommunicationMode;

            if (LocalOffer)
                return HoldStateHelper.GetHoldStateLocalOffer(local, remote, _callState);
            return HoldStateHelper.GetHoldStateRemoteOffer(local, remote, _callState);
        }
    }
}
