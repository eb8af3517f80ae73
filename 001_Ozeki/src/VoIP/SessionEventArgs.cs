/*
 * Event data for session-level transfers and state changes. The blind transfer arguments can turn
 * the request into DialInfo for the new leg. The state change arguments classify a transition as
 * an answer or an unhold by comparing the previous and current session states.
 */
using System;

namespace Ozeki.VoIP
{
    public class SessionAttendedTransferEventArgs : EventArgs
    {
        public SessionAttendedTransferEventArgs(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
        {
            Transferor = transferor;
            Transferee = transferee;
            Target = target;
        }

        public ISessionCall Transferor { get; private set; }

        public ISessionCall Transferee { get; private set; }

        public ISessionCall Target { get; private set; }
    }

    public class SessionBlindTransferEventArgs : EventArgs
    {
        public SessionBlindTransferEventArgs(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            Transferor = transferor;
            Transferee = transferee;
            Target = target;
        }

        public ISessionCall Transferor { get; private set; }

        public ISessionCall Transferee { get; private set; }

        public BlindTransferArgs Target { get; private set; }

        /// <summary>
        /// Picks the destination and the caller ID by priority. The destination is
        /// Target.TargetSIPAddress when set, otherwise Target.Target. The caller ID is the first
        /// available of: the SIP address the transferee's owner gives for its caller ID, when the
        /// owner is an ISIPExtension; then the transferee's CallerIDAsCaller; then the owner's
        /// extension ID. Returns null when there is no target.
        /// </summary>
        public DialInfo GetDialInfo()
        {
            if (Target == null)
                return null;

            var calleeCallerID = Transferee.CallerIDAsCaller;
            var inviteCalleePhoneNumber = GetSIPCallerID();

            if (Target.TargetSIPAddress != null)
            {
                if (inviteCalleePhoneNumber != null) return new DialInfo(Target.TargetSIPAddress, inviteCalleePhoneNumber);
                else if (calleeCallerID != null) return new DialInfo(Target.TargetSIPAddress, Transferee.CallerIDAsCaller);
                else return new DialInfo(Target.TargetSIPAddress, Transferee.Owner.ExtensionID);
            }
            else
            {
                if (inviteCalleePhoneNumber != null) return new DialInfo(Target.Target, inviteCalleePhoneNumber);
                else if (calleeCallerID != null) return new DialInfo(Target.Target, Transferee.CallerIDAsCaller);
                else return new DialInfo(Target.Target, Transferee.Owner.ExtensionID);
            }
        }

        /// <summary>
        /// Returns null when the transferee's owner is not a SIP extension.
        /// </summary>
        private SIPAddress GetSIPCallerID()
        {
            var callerExt = Transferee.Owner as ISIPExtension;
            if (callerExt == null)
                return null;

            return callerExt.GetDialInfoSIPAddress(Transferee.CallerIDAsCaller);
        }
    }

    public class SessionStateChangeEventArgs : EventArgs
    {
        public SessionState PreviousSessionState { get; set; }
        public SessionState SessionState { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// PreviousSessionState is not set here and keeps the enum's default until the raiser
        /// assigns it; both classification properties read it.
        /// </summary>
        public SessionStateChangeEventArgs(SessionState state, int statusCode = 0, string reasonPhrase = "")
        {
            this.SessionState = state;
            this.StatusCode = statusCode;
            this.ReasonPhrase = reasonPhrase;
        }

        /// <summary>
        /// True only for a change into InCall from a setup or ringing state; for example, ringing
        /// to InCall counts, but held to InCall does not.
        /// </summary>
        public bool IsCallAnsweredEvent
        {
            get
            {
                if (SessionState != SessionState.InCall)
                    return false;

                if (PreviousSessionState.IsSetup())
                    return true;

                if (PreviousSessionState.IsRinging())
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True only for a change into InCall from a held state.
        /// </summary>
        public bool IsUnholdEvent
        {
            get
            {
                if (this.SessionState != SessionState.InCall)
                    return false;

                if (PreviousSessionState.IsHeld())
                    return true;

                return false;
            }
        }
    }
}
