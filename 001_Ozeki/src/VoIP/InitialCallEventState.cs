/*
 * Base of every call event state, built from CallEventStateArgs. By default it forwards the
 * initial INVITE, INFO and MESSAGE requests to the other party, leaves transfer and redirection
 * handling to the invocator, reports CallState.Error, and otherwise does nothing. It also offers
 * subclasses helpers for reporting session states, building a transfer media description, and
 * making the sequence number and Call-ID used for PBX-originated requests.
 */
using Ozeki.Media;

using System;

namespace Ozeki.VoIP
{
    internal class InitialCallEventState
    {
        /// <summary>
        /// This single Random is shared by all instances and used only by GeneratePBXCSeq.
        /// </summary>
        private static Random random = new Random();

        protected ICallEventInvocatorBase InvocatorBase { get; private set; }

        protected ISessionCall Call { get; private set; }
        protected ISessionCall OtherParty { get; private set; }
        protected CallParty CallParty { get; private set; }

        public virtual CallEventStates Type
        {
            get { return CallEventStates.Initial; }
        }

        public InitialCallEventState(CallEventStateArgs args)
        {
            Call = args.Call;
            CallParty = args.CallParty;
            OtherParty = args.OtherParty;
            InvocatorBase = args.InvocatorBase;
        }

        internal virtual void OnInitialInviteReceived(InviteArgs e)
        {
            OtherParty.Invite.SendInitialInvite(e);
        }

        internal virtual void OnCancelReceived(CancelRequestArgs e)
        {
        }

        internal virtual void OnACKReceived(AckArgs e)
        {
        }

        internal virtual void SessionModificationRequested(object sender, InviteArgs e)
        {
        }

        internal virtual void OnByeReceived(ByeRequestArgs e)
        {
        }

        internal virtual void OnBlindTransferRequest(object sender, BlindTransferArgs e)
        {
            InvocatorBase.OnBlindTransferRequest(Call, OtherParty, e);
        }

        internal virtual void OnAttendedTransferRequest(object sender, AttendedTransferArgs e)
        {
            InvocatorBase.OnAttendedTransferRequest(Call, OtherParty, e.Target);
        }

        internal virtual void OnInfoReceived(object sender, InfoRequestArgs e)
        {
            OtherParty.Info.SendInfo(e);
        }

        internal virtual void OnMessageReceived(object sender, InstantMessage e)
        {
            OtherParty.Message.SendMessage(e);
        }

        internal virtual void OnProvisonalResponseReceived(InviteResponseArgs e)
        {
        }

        internal virtual void OnOKResponseReceived(InviteResponseArgs e)
        {
        }

        internal void OnRedirectionResponseReceived(InviteResponseArgs e)
        {
            // This method is not virtual, so redirection always goes to the invocator unchanged.
            InvocatorBase.OnRedirected(e.Details.RedirectionInfo);
        }

        internal virtual void OnFailureResponseReceived(InviteResponseArgs e)
        {
        }

        internal virtual void Start()
        {
        }

        protected void LogEnterMethod(string message)
        {
            string logMessage = string.Format("(Begin) {0}", message);
        }

        protected void LogExitMethod(string message)
        {
            string logMessage = string.Format("(End) {0}", message);
        }

        internal virtual void CallStateChanged(CallStateChangedArgs e)
        {
            // The call's error value is cast to int to serve as the status code.
            if (e.State == CallState.Error)
                InvocatorBase.OnChangeSessionState(CallParty, SessionState.Error, (int)e.Error, e.Reason);
        }

        protected void OnChangeSessionState(SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            // Tags the new state with this leg's party before handing it to the invocator.
            InvocatorBase.OnChangeSessionState(CallParty, newState, statusCode, reasonPhrase);
        }

        /// <summary>
        /// Takes the caller leg's description for Caller and the other party's for any other value,
        /// and returns null if that source is null. Every channel of the clone is set to
        /// SendReceive, so an on-hold SendOnly channel comes back SendReceive.
        /// </summary>
        protected Media.MediaDescription CreateTransferMediaDescription(CallParty callParty)
        {
            Media.MediaDescription result;

            if (callParty == CallParty.Caller) {
                if (Call.MediaDescription == null)
                    return null;

                result = Call.MediaDescription.Clone();
            }
            else {
                if (OtherParty.MediaDescription == null)
                    return null;

                result = OtherParty.MediaDescription.Clone();
            }

            foreach (Media.MediaChannelDescription mediaDescription in result.MediaChannels) {
                mediaDescription.CommunicationMode = Media.CommunicationMode.SendReceive;
            }

            return result;
        }

        protected int GeneratePBXCSeq()
        {
            // Returns a value from 10000 to 14999; the upper bound is exclusive.
            return random.Next(10000, 15000);
        }

        protected string GeneratePBXCallID()
        {
            // Always returns the same fixed Call-ID for requests the PBX originates.
            return "PBX";
        }
    }
}
