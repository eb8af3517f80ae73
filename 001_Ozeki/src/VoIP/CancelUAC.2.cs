/*
 * Sends CANCEL requests for pending outgoing INVITEs and routes the responses to those CANCELs
 * back to their call. SendCancel finds the first INVITE recorded for a transaction and transmits a
 * CANCEL built from it through UserAgent. HandleResponse later matches the CANCEL response to a
 * call through the shared CallHelper. An error response removes the call, and any other response
 * goes to the call's ICancelReceiver.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    //Processing CANCEL Response (RFC 3261, Section 9.2, page 92++)
    public class CancelUAC : IUACExtension, ICancelSenderUA
    {
        private MessageFactory _messageFactory;
        private CallHelper _callHelper;

        public CancelUAC(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _callHelper = container.Resolve<CallHelper>();
        }


        /// <summary>
        /// Assigned from outside; SendCancel dereferences it, so it has to be set before a CANCEL
        /// is sent.
        /// </summary>
        public IUserAgentLayer UserAgent
        {
            get;
            set;
        }

        public bool CanHandleResponse(Response resp)
        {
            if (!SIPMessageUtils.IsResponse(resp, MethodType.Cancel))
                return false;

            return true;
        }

        public void HandleResponse(Response resp)
        {
            IBaseSIPCall call = _callHelper.GetCall(resp);

            if (call == null)
                return;

            // we dispose upon receiving error
            if (resp.StatusLine.StatusCode >= 400)
            {
                // A status of 400 or above drops the call without notifying its ICancelReceiver; a
                // 481, for example, ends here.
                _callHelper.RemoveCall(call);
                return;
            }

            // For responses below 400 the call stays registered and, if it has a cancel receiver,
            // gets the parsed response.
            ICancelReceiver recv = call.GetManager<ICancelReceiver>();

            if (recv == null)
                return;

            CancelResponseArgs args = new CancelResponseArgs();
            args.SetFromSIPMessage(resp);

            recv.OnResponseReceived(args);
        }

        //UAC Behavior (RFC 3261, Section 9.1, page 88)
        public bool SendCancel(TransactionID transactionID, CancelRequestArgs args)
        {
            // Returns false and sends nothing when no INVITE is recorded for this transaction, so
            // callers can tell there was nothing to cancel.
            Request invReq = _callHelper.GetFirstInvite(transactionID);

            if (invReq == null)
            {
                return false;
            }

            Request reqCancel = _messageFactory.GenerateCancelRequest(invReq);
            UserAgent.TransmitMessage(reqCancel);

            return true;
        }

    }
}
