/*
 * Takes this leg off a third-party hold. Start re-INVITEs it with the other party's media
 * reopened, and the inherited base completes the exchange.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class ThirdPartyUnholdEventState : AbstractThirdPartyHoldEventState
    {
        public ThirdPartyUnholdEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void Start()
        {
            Media.MediaDescription mediaDescription = OtherParty.MediaDescription.Clone();

            foreach (Media.MediaChannelDescription mediaDesc in mediaDescription.MediaChannels) {
                // An Inactive channel is only brought up to SendOnly. Every other mode, including
                // SendOnly and RecvOnly, becomes SendReceive.
                if (mediaDesc.CommunicationMode == Media.CommunicationMode.Inactive)
                    mediaDesc.CommunicationMode = Media.CommunicationMode.SendOnly;
                else
                    mediaDesc.CommunicationMode = Media.CommunicationMode.SendReceive;
            }

            int cSeq = GeneratePBXCSeq();
            string callID = GeneratePBXCallID();
            InviteArgs req = new InviteArgs(OtherParty.Owner.ExtensionID);
            req.CSeq = cSeq;
            req.CallID = callID;
            req.MediaDescription = mediaDescription;

            Call.Invite.SendReInvite(req);
        }
    }
}
