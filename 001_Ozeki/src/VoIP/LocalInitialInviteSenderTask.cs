using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Starts an outgoing local call: the initial INVITE goes to the other side (the session),
    /// with a local offer, or without SDP so that the offer comes in the response.
    /// </summary>
    internal class LocalInitialInviteSenderTask : LocalInviteSenderTask
    {
        private readonly bool _localOffer;

        public LocalInitialInviteSenderTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, bool localOffer)
            : base(call, byeManager, session)
        {
            _localOffer = localOffer;
        }

        /// <summary>
        /// An incoming call, or a call that has already left Created, sends no initial INVITE.
        /// </summary>
        protected override bool OnStart()
        {
            if (Call.IsIncoming || Call.CallState != CallState.Created)
            {
                OnFinished();
                return false;
            }

            // The session answers with the other party's SIP info, so the local media address can
            // be chosen toward it.
            Session.OnBeginCallIndication();

            Call.CallStateManager.SetState(CallState.Setup, 0, "Calling", false);

            if (_localOffer)
            {
                Tuple<string, INatConfiguration> networkParams = UpdateNetworkParams(null, Call.OtherPartyInfo);
                Call.MediaSession.LocalOffer(networkParams.Item1, Call.DialParams.MediaTypes, GetMediaProtocol(), networkParams.Item2);
            }

            var invite = CreateInitialInviteArgs(Call.DialParams.DialInfo.Dialed, Call.DialParams.DialInfo.SIPDialed);
            if (!_localOffer)
                invite.MediaDescription = null;

            LogManager.LogWithCode(Call.Logger, 70033, string.Format("Sending initial INVITE. CSeq:{0}, UserID:{1}", invite.CSeq, invite.UserID));

            OfferAnswerState = new OutgoingInviteOfferAnswerState();
            OfferAnswerState.Invite(invite.MediaDescription, Call.CallState);
            Session.OnInitialInviteReceived(invite);

            Call.CallStateManager.OnCallStateChanged();
            return true;
        }
    }
}
