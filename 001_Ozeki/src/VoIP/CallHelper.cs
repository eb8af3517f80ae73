/*
 * Looks up calls, dialogs, transactions and requests for SIP message handling, all through
 * containers resolved once from the dependency container. Call lookups try active dialog ids
 * before the pending id, and request lookups go from a response or call to its transaction and
 * take the stored request message. It also converts between SDP and MediaDescription through the
 * SDP factory and fills in standard reason phrases.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class CallHelper
    {
        private ISDPFactory _sdpProvider;
        private SIPCallContainer _callContainer;
        private IDialogContainer _dialogContainer;
        private ITransactionContainer _transactionContainer;
        /// <summary>
        /// Kept apart from the transaction container; GetFirstInvite reads from this buffer.
        /// </summary>
        private RequestContentBuffer _requestContainer;
        private SIPReasonPhrases _reasonPhrases;

        public CallHelper(DependencyContainer container)
        {
            _callContainer = container.Resolve<SIPCallContainer>();
            _sdpProvider = container.Resolve<ISDPFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _requestContainer = container.Resolve<RequestContentBuffer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _reasonPhrases = new SIPReasonPhrases();

        }
        public ISIPDialog GetDialog(DialogID dialogID)
        {
            if (dialogID == null)
            {
                return null;
            }

            return _dialogContainer.TryGetDialog(dialogID);
        }

        public ISIPDialog GetDialog(SIPMessage msg)
        {
            return _dialogContainer.TryGetDialog(msg);
        }

        public ISIPDialog GetDialog(IBaseSIPCall call)
        {
            // A call without a DialogID yields null without querying the dialog container.
            if (call.DialogID == null)
            {
                return null;
            }

            var dialog = _dialogContainer.TryGetDialog(call.DialogID);
            if (dialog == null)
            {
                return null;
            }

            return dialog;
        }

        public IBaseSIPCall GetCall(SIPMessage msg, DialogID dialogID)
        {
            IBaseSIPCall call = null;
            if (dialogID != null)
            {
                call = _callContainer.TryGetActiveCall(dialogID);
            }

            if (call == null)
            {
                // Falls back to the pending id computed from the message when no dialog id is
                // given or no active call matches it.
                var pDialogID = PendingDialogID.CalculateFromSIPMessage(msg);
                call = _callContainer.TryGetPendingCall(pDialogID);
            }

            return call;

        }

        public IBaseSIPCall GetCall(SIPMessage msg)
        {

            // Builds UAC, UAS and pending ids from the message and delegates to the DialogIDs
            // overload.
            var dialogsIDs = DialogIDs.CreateFromSIPMessage(msg);

            return GetCall(dialogsIDs);


        }


        public Request GetRequest(Response resp)
        {
            // A response is matched to its transaction, whose stored request is returned; no id or
            // no transaction gives null.
            TransactionID transactionID = TransactionID.GetTransactionID(resp);

            if (transactionID == null)
            {
                return null;
            }

            var trans = _transactionContainer.GetTransaction(transactionID);
            if (trans == null)
            {
                return null;
            }


            return trans.RequestMessage;
        }

        public Request GetLastRemoteInvite(IBaseSIPCall call)
        {
            var dialog = GetDialog(call);
            if (dialog != null)
            {
                return GetLastRemoteInvite(dialog);
            }
            else
            {
                // Without a dialog this falls back to the initial INVITE, found through the call's
                // pending transaction.
                return GetInitialInvite(call);
            }
        }

        public Request GetInitialInvite(IBaseSIPCall call)
        {
            var dialog = GetDialog(call);

            // if there is a sip dialog get from that
            if (dialog != null)
            {
                return dialog.RequestMessage;
            }
            else if (call.PendingDialogID == null)
            {
                return null;
            }

            // if we still don't have it get it from the transaction if it is pending
            var transactionID = call.PendingDialogID.GetTransactionID();

            if (transactionID == null)
            {
                return null;
            }

            var trans = _transactionContainer.GetTransaction(transactionID);
            if (trans == null)
            {
                return null;
            }


            return trans.RequestMessage;






        }


        public Request GetFirstInvite(TransactionID transactionID)
        {
            // Reads from the request buffer, not the transaction container used by the other
            // request lookups.
            return _requestContainer.GetRequest(transactionID);
        }



        public Request GetRequest(TransactionID transactionID)
        {
            if (transactionID == null)
            {
                return null;
            }

            var trans = _transactionContainer.GetTransaction(transactionID);
            if (trans == null)
            {
                return null;
            }


            return trans.RequestMessage;
        }

        public Request GetLastRemoteInvite(ISIPDialog dialog)
        {
            // Uses the transaction id the dialog recorded for the most recent INVITE received from
            // the remote side.
            var trans = _transactionContainer.GetTransaction(dialog.LastRemoteInviteTransactionID);
            if (trans == null)
            {
                return null;
            }


            return trans.RequestMessage;

        }


        public SDPMessage CreateSDP(MediaDescription mediaDescription)
        {
            return _sdpProvider.CreateSDPMessage(mediaDescription);

        }

        public MediaDescription GetMediaDescription(SIPMessage message)
        {
            // A message without an SDP body yields null instead of an empty description.
            if (message.SDP == null)
            {
                return null;
            }

            return _sdpProvider.CreateMediaDescription(message.SDP);
        }


        public void RemoveCall(IBaseSIPCall call)
        {
            // Removes both entries because a call can sit in the pending and active maps at once;
            // each removal returns false when the call lacks that id.
            _callContainer.RemoveActiveCall(call);
            _callContainer.RemovePendingCall(call);
        }

        public IBaseSIPCall GetCall(DialogID dialogID)
        {
            if (dialogID == null)
            {
                return null;
            }

            return _callContainer.TryGetActiveCall(dialogID);
        }

        public IBaseSIPCall GetCall(DialogIDs dialogIDs)
        {

            IBaseSIPCall call = null;

            // Order matters: UAC dialog id, then UAS dialog id, then the pending id if the message
            // produced one.
            call = GetCall(dialogIDs.UACDialogID);

            if (call == null)
            {
                call = GetCall(dialogIDs.UASDialogID);
            }

            if (call == null && dialogIDs.PendingDialogID != null)
            {
                call = _callContainer.TryGetPendingCall(dialogIDs.PendingDialogID);
            }

            return call;

        }

        public string GetReasonPhrase(int code, string reasonPhrase)
        {
            // An explicit phrase wins; otherwise the standard one for the code is used, so code
            // 486 with an empty phrase gets the table text for 486.
            if (!string.IsNullOrEmpty(reasonPhrase))
            {
                return reasonPhrase;
            }

            return _reasonPhrases.GetReasonPhrase(code);
        }


        internal bool IsMidDialogResponse(Response resp)
        {
            // A response counts as mid-dialog when the request it answers is; an unknown
            // transaction gives false.
            var req = GetRequest(resp);
            if (req == null)
            {
                return false;
            }


            return SIPMessageUtils.IsMidDialogRequest(req);


        }

    }
}
