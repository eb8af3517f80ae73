/*
 * Relays an established call between the two legs. Re-INVITEs, their responses, ACKs and BYEs pass
 * through to the other party. The Refresher flag, set when this leg asks to modify the session,
 * makes the next call-state change be translated into an in-call or on-hold session state.
 */
using System;

namespace Ozeki.VoIP
{
    internal class InCallEventState : FailureHandlingEventState
    {
        /// <summary>
        /// This is true only between a modification request, or a PBX re-INVITE that sets it, and
        /// the next CallStateChanged, which clears it whether or not any state matched.
        /// </summary>
        protected bool Refresher { get; set; }

        public override CallEventStates Type
        {
            get { return CallEventStates.InCall; }
        }

        public InCallEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void SessionModificationRequested(object sender, InviteArgs e)
        {
            Refresher = true;
            OtherParty.Invite.SendReInvite(e);
        }

        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            OtherParty.Invite.SendResponse(e);
        }

        internal override void OnFailureResponseReceived(InviteResponseArgs e)
        {
            // Failure responses are forwarded instead of being reported as Error as the base
            // would.
            OtherParty.Invite.SendResponse(e);
        }

        internal override void OnACKReceived(AckArgs e)
        {
            OtherParty.Invite.SendACK(e);
        }

        internal override void OnByeReceived(ByeRequestArgs e)
        {
            // A ringing other party cannot receive a BYE, so its pending INVITE is cancelled
            // instead.
            if (OtherParty.CallState.IsRinging())
                OtherParty.Cancel.SendCancel();
            else
                OtherParty.Bye.SendBye(e);

            if (CallParty == CallParty.Caller)
                OnChangeSessionState(SessionState.CallerHungUp);
            else
                OnChangeSessionState(SessionState.CalleeHungUp);
        }

        /// <summary>
        /// This override does not call the base, so CallState.Error is not reported while in call.
        /// </summary>
        internal override void CallStateChanged(CallStateChangedArgs e)
        {
            if (Refresher) {
                Refresher = false;

                if (e.State == CallState.InCall) {
                    OnChangeSessionState(SessionState.InCall);
                    return;
                }

                // For example, a caller leg that reaches LocalHeld or InactiveHeld reports
                // CalleeOnHold, while RemoteHeld reports CallerOnHold. The callee branch mirrors
                // this.
                if (CallParty == CallParty.Caller) {
                    if (e.State == CallState.LocalHeld || e.State == CallState.InactiveHeld) {
                        OnChangeSessionState(SessionState.CalleeOnHold);
                        return;
                    }

                    if (e.State == CallState.RemoteHeld) {
                        OnChangeSessionState(SessionState.CallerOnHold);
                        return;
                    }
                }

                if (CallParty == CallParty.Callee) {
                    if (e.State == CallState.LocalHeld || e.State == CallState.InactiveHeld) {
                        OnChangeSessionState(SessionState.CallerOnHold);
                        return;
                    }

                    if (e.State == CallState.RemoteHeld) {
                        OnChangeSessionState(SessionState.CalleeOnHold);
                        return;
                    }
                }
            }
        }
    }
}
