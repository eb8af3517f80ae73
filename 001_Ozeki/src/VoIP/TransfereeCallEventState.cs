/*
 * Handles the transferee's call after transfer. It behaves as the transferor state, but it passes
 * BYE on to the other party and refuses further transfers with 403.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class TransfereeCallEventState : TransferorCallEventState
    {
        public override CallEventStates Type
        {
            get { return CallEventStates.Transferee; }
        }

        public TransfereeCallEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void OnByeReceived(ByeRequestArgs e)
        {
            // The BYE is forwarded first, and the base then reports the hang-up for this party.
            OtherParty.Bye.SendBye(e);
            base.OnByeReceived(e);
        }

        internal override void OnBlindTransferRequest(object sender, BlindTransferArgs e)
        {
            Call.Transfer.RejectTransfer(403);
        }

        internal override void OnAttendedTransferRequest(object sender, AttendedTransferArgs e)
        {
            Call.Transfer.RejectTransfer(403);
        }
    }
}
