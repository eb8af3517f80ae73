/*
 * Puts this leg on hold on behalf of the other party. Start re-INVITEs it with every channel of
 * the other party's media set to SendOnly, and the inherited base handles the 200 OK, ACK and
 * later hold-state reporting.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class ThirdPartyHoldEventState : AbstractThirdPartyHoldEventState
    {
        public ThirdPartyHoldEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void Start()
        {
            Media.MediaDescription mediaDescription = OtherParty.MediaDescription.Clone();

            foreach (Media.MediaChannelDescription mediaChannelDescription in mediaDescription.MediaChannels) {
                // Every channel is made SendOnly, whatever its mode was before, including
                // Inactive.
                mediaChannelDescription.CommunicationMode = Media.CommunicationMode.SendOnly;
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
