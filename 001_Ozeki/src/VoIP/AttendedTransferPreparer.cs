/*
 * Switches a call into the Transferring state for an attended transfer, putting it on hold first
 * if it is not already held. If the call is already LocalHeld or InactiveHeld, Start switches it
 * at once and does not raise AttendedTransferPrepared. Otherwise Start sends a hold, waits for the
 * session's InviteFinished, then switches the call and raises the event. End puts back the state
 * saved in _stateBeforeTransfer. When the hold was forced by Start, End sets that state silently
 * and then unholds the call. End returns false if no Start is in progress.
 */
using System;

namespace Ozeki.VoIP
{
    internal class AttendedTransferPreparer
    {
        private IInternalLocalCall _call;
        private ILocalInviteManager _inviteManager;
        private ILocalReferManager _referManager;

        /// <summary>
        /// _attendedTransferring marks a Start that has not yet been ended.
        /// _attendedTransferForceHold records that Start put the call on hold itself, so End has to
        /// undo the hold.
        /// </summary>
        private bool _attendedTransferring;
        private bool _attendedTransferForceHold;
        private CallState _stateBeforeTransfer;
        public AttendedTransferPreparer(IInternalLocalCall call, ILocalReferManager referManager, ILocalInviteManager inviteManager)
        {
            _call =  call;
            _referManager = referManager;
            _inviteManager = inviteManager;
        }

        public bool Start()
        {
            // A repeated Start returns true and does nothing, even while the hold it sent earlier
            // is still pending.
            if(_attendedTransferring)
            {
                return true;
            }
            _attendedTransferring = true;
            if (_call.CallState != CallState.LocalHeld
                && _call.CallState != CallState.InactiveHeld)
            {
                _attendedTransferForceHold = true;
                //prepared in Session_InviteFinished
                _inviteManager.Session.InviteFinished += Session_InviteFinished;
                _inviteManager.Hold();
                // False tells the caller that preparation is still pending. It finishes when
                // Session_InviteFinished runs.
                return false;
            }
            OnAttendedTransferPrepared(false);
            return true;
        }

        public bool End()
        {
            if(_attendedTransferring == false)
            {
                return false;
            }
            _attendedTransferring = false;
            if(_attendedTransferForceHold)
            {
                _call.CallStateManager.SetSilentState(_stateBeforeTransfer, "Transfer failed");
                _inviteManager.Unhold();
            }
            else
            {
                _call.CallStateManager.SetState(_stateBeforeTransfer, 0, "Transfer failed", true);
            }
            _attendedTransferForceHold = false;
            return true;
        }

        private void Session_InviteFinished(object sender, EventArgs e)
        {
            if(_attendedTransferring == false)
            {
                return;
            }
            _inviteManager.Session.InviteFinished -= Session_InviteFinished;
            OnAttendedTransferPrepared(true);
        }

        private void OnAttendedTransferPrepared(bool raiseEvent = true)
        {
            // On the forced-hold path this runs after the hold re-INVITE has finished, so the
            // saved state is the one the call has after the hold. End restores that state before
            // it unholds.
            _stateBeforeTransfer = _call.CallState;
            // The state is set with the final flag false. The change is announced separately at
            // the end, after the prepared event.
            _call.CallStateManager.SetState(CallState.Transferring, 0, "Transferring", false);
            if (raiseEvent)
            {
                _referManager.OnAttendedTransferPrepared();
            }
            _call.CallStateManager.OnCallStateChanged();
        }
    }
}
