using System;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Base of the INVITE tasks of a local call: the offer/answer state of the exchange, call
    /// state updates from responses, and the media session updates from the SDP that the other
    /// side (the session) sends.
    /// </summary>
    public abstract class AbstractLocalInviteManager : AbstractCallRequestTask
    {
        protected IInternalLocalCall Call { get; private set; }
        protected IByeManager ByeUA { get; private set; }
        protected SessionInviteManager Session { get; private set; }
        protected OfferAnswerState OfferAnswerState { get; set; }

        protected AbstractLocalInviteManager(IInternalLocalCall call, IByeManager byeUA, SessionInviteManager session)
        {
            Call = call;
            ByeUA = byeUA;
            Session = session;
        }

        public override string Type
        {
            get { return "INVITE"; }
        }

        public override void OnResponseReceived(ICallResponse response)
        {
            InviteResponseArgs args = response as InviteResponseArgs;
            if (args != null)
                OnResponseReceived(args);
        }

        protected virtual void OnResponseReceived(InviteResponseArgs args)
        {
        }

        /// <summary>
        /// Sets the call state that the response's status code means. A final response other
        /// than 2xx ends the exchange. With raiseStateChanged the change is reported at once;
        /// otherwise the caller reports it (the result tells whether there is one).
        /// </summary>
        protected bool UpdateCallState(InviteResponseArgs args, bool raiseStateChanged = false)
        {
            CallStateHelperResult result = CallStateHelper.OnInviteResponseReceived(args);
            bool changed = false;

            if (result != null && !result.NoStateChange)
            {
                string reasonPhrase = result.ReasonPhrase ?? args.ReasonPhrase;
                if (result.CallState != null)
                {
                    Call.CallStateManager.SetState(result.CallState.Value, args.StatusCode, reasonPhrase, false);
                    changed = true;
                }
                else if (result.CallError != null)
                {
                    Call.CallStateManager.SetCallError(result.CallError.Value, args.StatusCode, reasonPhrase, false);
                    changed = true;
                }
            }

            if (changed && raiseStateChanged)
                Call.CallStateManager.OnCallStateChanged();

            if (args.StatusCode >= 300)
                OnFinished();

            return changed;
        }

        /// <summary>
        /// The SDP is the answer to the offer this call made.
        /// </summary>
        protected void ReceiveRemoteAnswer(MediaDescription mediaDescription, CallOptionalHeaders details)
        {
            Call.MediaSession.RemoteAnswerReceived(mediaDescription);
            Call.InternalMediaManager.ModifyMediaSession(Call.MediaSession.RemoteMediaDescription, details, false);
        }

        /// <summary>
        /// The SDP is an offer of the other party; the local answer is made on the local address
        /// toward that party.
        /// </summary>
        protected void ReceiveRemoteOffer(MediaDescription mediaDescription, UserSIPInfo otherPartyInfo)
        {
            Tuple<string, INatConfiguration> networkParams = UpdateNetworkParams(mediaDescription, otherPartyInfo);
            Call.MediaSession.RemoteOfferReceived(mediaDescription, networkParams.Item1, networkParams.Item2);
        }

        /// <summary>
        /// The local media address and NAT settings toward the other party: the address that
        /// reaches the offer's connection address (or the SIP transport's local address, or
        /// loopback), and no NAT traversal inside the other party's subnet.
        /// </summary>
        protected Tuple<string, INatConfiguration> UpdateNetworkParams(MediaDescription mediaOffer, UserSIPInfo otherPartyInfo)
        {
            SIPCallBasicInfo callInfo = otherPartyInfo != null ? otherPartyInfo.Info : null;
            string localAddress = LocalChannelHelper.DetectLocalAddress(callInfo, mediaOffer);
            string remoteAddress = otherPartyInfo != null ? otherPartyInfo.RemoteAddress : null;
            string channelAddress = mediaOffer != null ? mediaOffer.GetConnection() : null;
            INatConfiguration natConfig = otherPartyInfo != null ? otherPartyInfo.SDPNatConfig : null;
            return Tuple.Create(localAddress, LocalChannelHelper.DetectNatConfiguration(localAddress, remoteAddress, channelAddress, natConfig));
        }

        /// <summary>
        /// SRTP (RTP/SAVP) unless the call's SRTP mode is None.
        /// </summary>
        protected MediaProtocol GetMediaProtocol()
        {
            SRTPMode? srtpMode = Call.DialParams != null ? Call.DialParams.SRTPMode : null;
            if (srtpMode == null || srtpMode.Value == SRTPMode.None)
                return MediaProtocol.RTP_AVP;
            return MediaProtocol.RTP_SAVP;
        }

        /// <summary>
        /// While the call is being transferred its state is kept by the transfer.
        /// </summary>
        protected bool IsTransferring()
        {
            return Call.TransferParams != null && Call.TransferParams.Transferring;
        }
    }
}
