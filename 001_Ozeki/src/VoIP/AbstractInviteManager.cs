/*
 * Shared base for the tasks that send or receive an INVITE. It holds the call, the owning INVITE
 * manager and the sender user agent. It turns InviteArgs into outgoing headers, rewrites SDP with
 * the manager's session name and origin, and maps an INVITE response to a call state. Subclasses
 * set OfferAnswerState when they start, and UpdateCallStateForResponse consults it before the
 * generic response mapping.
 */
using Ozeki.Media;
using System;
using System.Text;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal abstract class AbstractInviteManager : AbstractCallRequestTask
    {
        protected IInternalSIPCall Call { get; private set; }
        /// <summary>
        /// Set by subclasses in OnStart; while it is null, responses are mapped only through
        /// CallStateHelper.
        /// </summary>
        protected OfferAnswerState OfferAnswerState { get; set; }
        protected ILog Logger { get; private set; }
        protected ISIPInviteManager InviteManager { get; private set; }
        protected IInviteSenderUA InviteSenderUA { get; private set; }

        protected AbstractInviteManager(IInternalSIPCall args, ISIPInviteManager inviteManager)
        {
            Call = args;
            InviteManager = inviteManager;
            // Resolved once per task from the call's dependency container, and the task logs
            // through the INVITE manager's logger.
            InviteSenderUA = args.DependencyContainer.Resolve<IInviteSenderUA>();
            Logger = inviteManager.Logger;
        }

        public override string Type
        {
            get { return "INVITE"; }
        }

        /// <summary>
        /// Returns true when a state or error was recorded, and the caller must then invoke
        /// OnCallStateChanged itself after leaving any lock. The offer/answer state wins when it
        /// yields a result; otherwise CallStateHelper decides. A NoStateChange result finishes this
        /// task and returns false. A missing helper reason phrase falls back to the response's own.
        /// </summary>
        protected bool UpdateCallStateForResponse(InviteResponseArgs e)
        {
            if (OfferAnswerState != null)
            {
                var result = OfferAnswerState.Response(e.StatusCode, e.MediaDescription);

                if (result != null)
                {
                    Call.CallStateManager.SetState(result.CallState, e.StatusCode, result.ReasonPhrase);
                    return true;
                }
            }

            var stateUpdateParams = CallStateHelper.OnInviteResponseReceived(e);

            if (stateUpdateParams == null)
                return false;

            if (stateUpdateParams.NoStateChange)
            {
                OnFinished();
                return false;
            }

            var reasonPhrase = stateUpdateParams.ReasonPhrase ?? e.ReasonPhrase;

            if (stateUpdateParams.CallState != null)
            {
                Call.CallStateManager.SetState(stateUpdateParams.CallState.Value, e.StatusCode, reasonPhrase);
                return true; // Need to call OnStateChanged outside lock
            }

            if (stateUpdateParams.CallError != null)
            {
                Call.CallStateManager.SetCallError(stateUpdateParams.CallError.Value, e.StatusCode, reasonPhrase);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The request URI comes from the owner's mapping of the dial info; the mapped headers then
        /// get a local Contact for the user ID and a filtered SDP.
        /// </summary>
        protected InviteHeaders ConvertInviteArgs(InviteArgs args)
        {
            var owner = Call.BasicInfo.Owner;
            var requestURI = owner.GetRequestURI(args.DialInfo);

            InviteHeaders headers = owner.OutboundCallHeaderMapper.Convert(args, requestURI);

            headers.Contact = Call.CreateLocalContact(args.UserID);
            headers.MediaDescription = FilterMediaDescription(args.MediaDescription);

            return headers;
        }

        /// <summary>
        /// Null passes through as null. The manager's shared origin is updated first, then it and
        /// the manager's session name are set on the object returned by MediaDescriptionEx.Clone,
        /// which is what the method returns.
        /// </summary>
        protected MediaDescription FilterMediaDescription(MediaDescription mediaDescription)
        {
            if (mediaDescription == null)
                return null;

            LogManager.LogWithCode(Logger, 70033, String.Format("Filtering media description. SessionID:{0}, SessionVersion:{1}", mediaDescription.Origin.SessionId, mediaDescription.Origin.SessionVersion));

            var origin = InviteManager.Origin;
            origin.Update(null);

            LogManager.LogWithCode(Logger, 70033, String.Format("Origin updated. SessionID:{0}, SessionVersion:{1}", origin.SessionId, origin.SessionVersion));

            var modifiedMediaDescription = Media.MediaDescriptionEx.Clone(mediaDescription);
            modifiedMediaDescription.SessionName = InviteManager.SessionName;
            modifiedMediaDescription.Origin = origin;

            FilterCodecs(modifiedMediaDescription);

            return modifiedMediaDescription;
        }

        private void FilterCodecs(MediaDescription modifiedMediaDescription)
        {
            var config = Call.BasicInfo.Owner.BaseConfig;
        }
    }
}
