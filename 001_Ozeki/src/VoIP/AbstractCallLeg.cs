/*
 * Wraps one side of a bridged call: `Call` is the leg this object listens to and `Other` is the
 * opposite leg it acts on. The constructor attaches handlers to Call's invite, cancel and bye
 * channels, plus the message, info and transfer channels when Call exposes them. Subclasses supply
 * the abstract per-event handlers. This base class pushes Call's errors onto Other, raises Closed
 * when Call ends, and reports transfer requests through OnBlindTransferRequested and
 * OnAttendedTransferRequested. UnsubscribeFromEvents detaches the same set of handlers.
 */
using System;

namespace Ozeki.VoIP
{
    public abstract class AbstractCallLeg
    {
        // Events
        public event EventHandler Closed;

        public event EventHandler<BlindTransferArgs> BlindTransferRequested;

        public event EventHandler<AttendedTransferArgs> AttendedTransferRequested;

        // Properties
        protected ISessionCall Call { get; private set; }

        protected ISessionCall Other { get; private set; }

        /// <summary>
        /// Set to true by both transfer-request helpers below; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool Transferring { get; set; }

        // Constructor
        protected AbstractCallLeg(ISessionCall call, ISessionCall other)
        {
            Call = call;
            Other = other;
            // SubscribeToEvents is virtual and runs from this constructor, so a derived override
            // runs before the derived constructor body and cannot rely on fields that body
            // assigns.
            SubscribeToEvents();
        }

        
        // Methods
        protected virtual void SubscribeToEvents()
        {
            Call.InternalCallStateChanged += Call_InternalCallStateChanged;
            Call.Invite.BeginCallIndication += Invite_BeginCallIndication;

            Call.Invite.InitialInviteReceived += Call_InitialInviteReceived;
            Call.Invite.InviteResponseReceived += Call_InviteResponseReceived;
            Call.Invite.AckReceived += Call_AckReceived;
            Call.Invite.ReInviteReceived += Call_ReInviteReceived;

            Call.Cancel.CancelReceived += Call_CancelReceived;

            Call.Bye.ByeReceived += Call_ByeReceived;

            // Message, Info and Transfer may be null, so their handlers are attached only when
            // present; Invite, Cancel and Bye are dereferenced without a check and must be
            // non-null.
            if (Call.Message != null)
            {
                Call.Message.MessageReceived += Call_MessageReceived;
                Call.Message.ResponseReceived += Call_MessageResponseReceived;
            }
            
            if (Call.Info != null)
            {
                Call.Info.InfoReceived += Call_InfoReceived;
                Call.Info.ResponseReceived += Call_InfoResponseReceived;
            }

            if (Call.Transfer != null)
            {
                Call.Transfer.BlindTransferRequested += Call_BlindTransferRequested;
                Call.Transfer.AttendedTransferRequested += Call_AttendedTransferRequested;
                Call.Transfer.TransferResponseReceived += Call_TransferResponseReceived;
                Call.Transfer.TransferStateChanged += Call_TransferStateChanged;
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents with the same null checks; an override of one should be
        /// matched in the other so every attached handler is later removed.
        /// </summary>
        public virtual void UnsubscribeFromEvents()
        {
            Call.InternalCallStateChanged -= Call_InternalCallStateChanged;
            Call.Invite.BeginCallIndication -= Invite_BeginCallIndication;

            Call.Invite.InitialInviteReceived -= Call_InitialInviteReceived;
            Call.Invite.InviteResponseReceived -= Call_InviteResponseReceived;
            Call.Invite.AckReceived -= Call_AckReceived;
            Call.Invite.ReInviteReceived -= Call_ReInviteReceived;

            Call.Cancel.CancelReceived -= Call_CancelReceived;

            Call.Bye.ByeReceived -= Call_ByeReceived;

            if (Call.Message != null)
            {
                Call.Message.MessageReceived -= Call_MessageReceived;
                Call.Message.ResponseReceived -= Call_MessageResponseReceived;
            }

            if (Call.Info != null)
            {
                Call.Info.InfoReceived -= Call_InfoReceived;
                Call.Info.ResponseReceived -= Call_InfoResponseReceived;
            }

            if (Call.Transfer != null)
            {
                Call.Transfer.BlindTransferRequested -= Call_BlindTransferRequested;
                Call.Transfer.AttendedTransferRequested -= Call_AttendedTransferRequested;
                Call.Transfer.TransferResponseReceived -= Call_TransferResponseReceived;
                Call.Transfer.TransferStateChanged -= Call_TransferStateChanged;
            }
        }

        protected virtual void Call_InternalCallStateChanged(object sender, CallStateChangedArgs e)
        {
            // An error on this leg is copied onto Other with the same error, status code and
            // reason.
            if (e.State == CallState.Error)
            {
                Other.CallStateManager.SetCallError(e.Error, e.StatusCode, e.Reason, true);
            }

            // The error step above runs first, so Other already carries the error before Closed
            // handlers run for an ended call.
            if (CallStateEx.IsCallEnded(e.State))
            {
                // Copying the delegate to a local keeps a handler removed between the null check
                // and the call from causing a null reference.
                EventHandler handler = Closed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// When Call's invite signals that a call begins, the incoming call is started with Other's
        /// SIP info, so this side is presented with the opposite leg's identity.
        /// </summary>
        protected virtual void Invite_BeginCallIndication(object sender, EventArgs e)
        {
            UserSIPInfo otherInfo = Other.GetSIPInfo();
            Call.Invite.BeginIncomingCall(otherInfo);
        }

        protected abstract void Call_InitialInviteReceived(object sender, InviteArgs e);

        protected abstract void Call_CancelReceived(object sender, CancelRequestArgs e);

        protected abstract void Call_AckReceived(object sender, AckArgs e);

        protected abstract void Call_InviteResponseReceived(object sender, InviteResponseArgs e);

        protected abstract void Call_ReInviteReceived(object sender, InviteArgs e);

        protected abstract void Call_ByeReceived(object sender, ByeRequestArgs e);

        protected abstract void Call_InfoReceived(object sender, InfoRequestArgs e);

        protected abstract void Call_InfoResponseReceived(object sender, SIPInfoResponse e);

        protected abstract void Call_MessageReceived(object sender, InstantMessage e);

        protected abstract void Call_MessageResponseReceived(object sender, SIPInstantMessageResult e);

        protected abstract void Call_BlindTransferRequested(object sender, BlindTransferArgs e);
        protected abstract void Call_AttendedTransferRequested(object sender, AttendedTransferArgs e);

        protected abstract void Call_TransferResponseReceived(object sender, TransferResponseArgs e);
        protected abstract void Call_TransferStateChanged(object sender, TransferStateChangedEventArgs e);

        protected void OnBlindTransferRequested(BlindTransferArgs e)
        {
            // Set before handlers run, so any BlindTransferRequested subscriber already sees
            // Transferring as true.
            Transferring = true;

            EventHandler<BlindTransferArgs> handler = BlindTransferRequested;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnAttendedTransferRequested(AttendedTransferArgs e)
        {
            // Set before raising the event, for the same reason as in the blind-transfer helper.
            Transferring = true;

            EventHandler<AttendedTransferArgs> handler = AttendedTransferRequested;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
