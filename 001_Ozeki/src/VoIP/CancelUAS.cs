/*
 * Answers incoming CANCEL requests and terminates the INVITE they target. HandleRequest looks up
 * the transaction the CANCEL matches and replies 200 or 481 to the CANCEL itself. If that
 * transaction carried an INVITE, it then sends 487 Request Terminated for the INVITE, using the
 * dialog ID of an existing dialog found through the INVITE's pending dialog ID when there is one.
 * PassToCall finally removes the call from CallHelper and notifies the call's ICancelReceiver.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    //Processing CANCEL Requests (RFC 3261, Section 9.2, page 91)
    public class CancelUAS : IUASExtension
    {
        private MessageFactory _messageFactory;
        private ITransactionContainer _transactionContainer;
        private IDialogContainer _dialogContainer;
        private CallHelper _callHelper;
        private ILog _logger;

        public CancelUAS(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _callHelper = container.Resolve<CallHelper>();
            _logger = LogManager.GetLogger("SIP.UserAgentLayer.CallManager");
        }

        public IUserAgentLayer UserAgent
        {
            get;
            set;
        }

        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Cancel))
                return false;

            return true;
        }

        /// <summary>
        /// 9.2 Server Behavior
        /// 
        /// UAS behavior at the called party side.
        /// </summary>
        /// <param name="req"></param>
        public void HandleRequest(Request req)
        {
            AbstractTransaction transaction = _transactionContainer.FindCancelTransaction(req);
            // The CANCEL is always answered before anything else: 200 when a matching transaction
            // exists, 481 when none does.
            int statusCode = (transaction != null) ? ResponseCode.OK : ResponseCode.CallLegOrTransactionDoesNotExist;
            Response response = _messageFactory.GenerateResponse(req, statusCode, true);

            UserAgent.TransmitMessage(response);

            if (transaction == null)
            {
                // With no transaction there is no INVITE to terminate, so after the 481 only a log
                // entry is written.
                LogManager.LogWithCode(_logger, 31515, req.CSeq.Value);
                return;
            }

            Request inviteRequest = transaction.RequestMessage;

            // A CANCEL can match a non-INVITE transaction; that case is logged and no 487 is sent.
            if (!SIPMessageUtils.IsRequest(inviteRequest, MethodType.Invite))
            {
                LogManager.LogWithCode(_logger, 31516, req.CSeq.Value);
                return;
            }

            //According to RFC, section 9.2, we have to send 487 if we haven't sent a call setup response yet
            PendingDialogID pendingDialog = PendingDialogID.CalculateFromSIPMessage(inviteRequest);
            // A dialog found here means the INVITE already has dialog state, so the 487 carries
            // that dialog's ID instead of one generated for the request.
            ISIPDialog inDialog = _dialogContainer.TryGetDialog(pendingDialog);

            if (inDialog != null)
            {
                Response msg = _messageFactory.GenerateResponse(inviteRequest, ResponseCode.RequestTerminated, inDialog.DialogID);
                UserAgent.TransmitMessage(msg);

                // In this branch the call is looked up by dialog ID, and in the branch below by
                // the INVITE. If neither lookup finds it, the 487 has still been sent but nobody
                // is notified.
                IBaseSIPCall inDialogCall = _callHelper.GetCall(inDialog.DialogID);
                if (inDialogCall == null)
                    return;

                PassToCall(inDialogCall);
                return;
            }

            Response reqTerm = _messageFactory.GenerateResponse(inviteRequest, ResponseCode.RequestTerminated, true);
            UserAgent.TransmitMessage(reqTerm);

            IBaseSIPCall call = _callHelper.GetCall(inviteRequest);
            if (call == null)
                return;

            PassToCall(call);
        }

        private void PassToCall(IBaseSIPCall call)
        {
            // Removal happens before the receiver is notified, so OnRequestReceived runs with the
            // call already gone from CallHelper. The CancelRequestArgs passed on carry no data
            // from the CANCEL.
            _callHelper.RemoveCall(call);

            ICancelReceiver recv = call.GetManager<ICancelReceiver>();
            if (recv == null)
                return;

            CancelRequestArgs args = new CancelRequestArgs();
            recv.OnRequestReceived(args);
        }

    }

}
