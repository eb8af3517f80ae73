/*
 * Sends a PBX-originated re-INVITE to this leg, based on the other party's media, and ACKs its 200
 * OK locally. The later call-state change goes through InCallEventState's translation when the
 * constructor flag is set.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class PBXReInviteEventState : InCallEventState
    {
        public override CallEventStates Type
        {
            get { return CallEventStates.PBXReInvite; }
        }

        public PBXReInviteEventState(CallEventStateArgs args, bool isRefresher) : base(args)
        {
            // Setting Refresher here lets the call-state change that follows this re-INVITE be
            // reported as InCall or on-hold.
            Refresher = isRefresher;
        }

        internal override void Start()
        {
            Media.MediaDescription mediaDescription = OtherParty.MediaDescription.Clone();

            foreach (Media.MediaChannelDescription mediaChannelDescription in mediaDescription.MediaChannels) {
                // Only channels that are neither Inactive nor SendOnly are opened to SendReceive.
                // A RecvOnly channel, for example, becomes SendReceive, while a SendOnly channel
                // stays one-way.
                if (mediaChannelDescription.CommunicationMode != Media.CommunicationMode.Inactive &&
                    mediaChannelDescription.CommunicationMode != Media.CommunicationMode.SendOnly)
                    mediaChannelDescription.CommunicationMode = Media.CommunicationMode.SendReceive;
            }

            int cSeq = GeneratePBXCSeq();
            string callID = GeneratePBXCallID();
            InviteArgs req = new InviteArgs(OtherParty.Owner.ExtensionID);
            req.CSeq = cSeq;
            req.CallID = callID;
            req.MediaDescription = mediaDescription;

            Call.Invite.SendReInvite(req);
        }

        /// <summary>
        /// The PBX sent this re-INVITE itself, so the 200 OK is acknowledged on this leg rather
        /// than forwarded, unlike the base in-call state.
        /// </summary>
        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            AckArgs ack = new AckArgs();
            ack.CSeq = e.CSeq;
            ack.CallID = e.CallID;
            Call.Invite.SendACK(ack);
        }
    }
}
