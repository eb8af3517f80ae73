/*
 * Connects incoming SIP INVITEs to softphone calls. The constructor resolves its collaborators
 * from the dependency container and subscribes to the InviteUAS IncomingCallReceived event. For
 * each INVITE the handler picks a phone line and builds a SIP call. A Replaces INVITE is handed to
 * the session it names. Otherwise the INVITE is answered with NotFound or TemporarilyUnavailable,
 * or a softphone call is created and published through IncomingCall. That call is then rejected,
 * answered or set ringing according to the line's DoNotDisturb and AutoAnswer flags.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the softphone UA
    /// </summary>
    public class InviteUserAgent : IIncomingCallManager
    {
        /// <summary>
        /// Source of the IncomingCallReceived event. This field and the four below are assigned
        /// only in the constructor and never replaced.
        /// </summary>
        InviteUAS _incomingCallManager;
        PhoneLineContainer _phoneLineContainer;
        ClientSessionContainer _sessionContainer;
        ISoftphoneCallFactory _callFactory;
        ISIPCallFactory _sipCallFactory;

        /// <summary>
        /// Initializes a new InviteUserAgent
        /// </summary>
        /// <param name="container">dependency container</param>
        public InviteUserAgent(Common.DependencyContainer container)
        {
            // Collaborators are resolved once, so the handler keeps using the instances the
            // container returned at construction.
            _phoneLineContainer = container.Resolve<PhoneLineContainer>();
            _callFactory = container.Resolve<ISoftphoneCallFactory>();
            _sipCallFactory = container.Resolve<ISIPCallFactory>();
            _sessionContainer = container.Resolve<ClientSessionContainer>();
            _incomingCallManager =container.Resolve<InviteUAS>();
            // Subscribing after every field is assigned lets the handler rely on them. This class
            // never unsubscribes.
            _incomingCallManager.IncomingCallReceived += new EventHandler<IncomingInviteArgs>(IncomingCallManager_IncomingCallReceived);
        }

        /// <summary>
        /// Branch order matters: Replaces is checked before the line is null-checked. A transfer
        /// INVITE is therefore processed even when no local line matches.
        /// </summary>
        void IncomingCallManager_IncomingCallReceived(object sender, IncomingInviteArgs e)
        {
            // May be null. The SIP call below is still created with that null line, and the null
            // case is handled only after the Replaces branch.
            AbstractPhoneLine line = SelectPhoneLine(e.BasicInfo.Owner, e.BasicInfo.TransportInfo, e.Headers);
            var sipCall = _sipCallFactory.CreateIncomingCall(line, e.PendingDialogID, e.DialogID, e.BasicInfo, e.Headers);

            // A Replaces header marks an attended transfer that targets an existing dialog.
            ReplacesInfo replaces = e.Headers.ExtensionHeaders.Replaces;

            if (replaces != null)
            {
                // An unknown dialog ID is answered with NotFound, copying Call-ID and CSeq from
                // the request so the response matches it.
                if (_sessionContainer.TryGetSession(replaces.ReplaceDialogID) == null)
                {
                    InviteResponseArgs res_Session_Not_Found = new InviteResponseArgs(sipCall.UserID, ResponseCodes.NotFound, null);
                    res_Session_Not_Found.CallID = e.Headers.CallID;
                    res_Session_Not_Found.CSeq = e.Headers.CSeq;
                    // As in every rejection branch here, the SIP call is started before the
                    // response is sent on its Invite.
                    sipCall.Start();
                    sipCall.Invite.SendResponse(res_Session_Not_Found);
                    return;
                }

                // Hands the new SIP call to the existing session. No softphone call is created and
                // IncomingCall is not raised.
                HandleAttendedTransfer(sipCall, replaces);
                return;
            }

            // No matching line also yields NotFound.
            if (line == null)
            {
                InviteResponseArgs res_Not_Found = new InviteResponseArgs(sipCall.UserID, ResponseCodes.NotFound, null);
                res_Not_Found.CallID = e.Headers.CallID;
                res_Not_Found.CSeq = e.Headers.CSeq;
                sipCall.Start();
                sipCall.Invite.SendResponse(res_Not_Found);
                return;
            }

            // A null result, meaning the factory declined the call, is answered with
            // TemporarilyUnavailable.
            var call = _callFactory.CreateIncomingCall(line, sipCall);

            if (call == null)
            {
                // This branch takes the user ID from sipCall.Owner.ExtensionID, whereas the
                // NotFound branches use sipCall.UserID.
                InviteResponseArgs res_Temporary_Unavailable = new InviteResponseArgs(sipCall.Owner.ExtensionID, ResponseCodes.TemporarilyUnavailable, null);
                res_Temporary_Unavailable.CallID = e.Headers.CallID;
                res_Temporary_Unavailable.CSeq = e.Headers.CSeq;
                sipCall.Start();
                sipCall.Invite.SendResponse(res_Temporary_Unavailable);
                return;
            }

            // Started before IncomingCall is raised and before Reject, Answer or Respond run.
            sipCall.Start();

            // Rejected before the event, so subscribers receive a call already refused with reason
            // "Do Not Disturb".
            if (line.DoNotDisturb)
            {
                call.Reject("Do Not Disturb");
                OnIncomingCall(call, line);
                return;
            }

            // The event is raised before Answer, so subscribers see the call before it is
            // answered.
            if (line.AutoAnswer)
            {
                OnIncomingCall(call, line);
                call.Answer();
                return;
            }
                       
            OnIncomingCall(call, line);
            // Default path: subscribers are notified, then the caller receives Ringing.
            call.Respond(ResponseCodes.Ringing);
        }

        /// <summary>
        /// Selects a line for a call
        /// </summary>
        /// <param name="uaInstace">local endpoint</param>
        /// <param name="transportInfo">traffic info</param>
        /// <param name="details">headers</param>
        /// <returns>a line instance</returns>
        protected AbstractPhoneLine SelectPhoneLine(IUserAgentInstance uaInstace, Ozeki.Network.TransportInfo transportInfo, InviteHeaders details)
        {
            // Matches first by the local user agent instance, then by a SIPClientID built from the
            // transport and Request-URI. The second lookup's result is returned as is, including
            // null.
            AbstractPhoneLine line = _phoneLineContainer.GetPhoneLine(uaInstace);

            if (line != null)
                return line;

            SIPClientID clientID = new SIPClientID(transportInfo, details.RequestURI, null);
            return _phoneLineContainer.GetPhoneLine(clientID);
        }

        /// <summary>
        /// Caught when an incoming call received.
        /// </summary>
        public event EventHandler<IncomingCallEventArgs> IncomingCall;
        void OnIncomingCall(AbstractLocalCall call, IPhoneLine line)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null handler being invoked.
            EventHandler<IncomingCallEventArgs> handler = IncomingCall;
            if (handler != null)
                handler(this, new IncomingCallEventArgs(call, line));
        }

        private void HandleAttendedTransfer(SIPCall call, ReplacesInfo replaces)
        {
            // Looks the session up again. The caller has just checked it exists, so this relies on
            // it not being removed in between.
            SIPCall sessionToReplace = _sessionContainer.TryGetSession(replaces.ReplaceDialogID);
            // Replaces the existing session with the new call, passing true.
            sessionToReplace.Replace(call, true);
            return;
        }
    }
}
