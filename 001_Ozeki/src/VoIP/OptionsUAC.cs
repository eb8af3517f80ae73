/*
 * Sends OPTIONS requests, outside or inside a dialog, and reports the outcome to the
 * IOptionsReceiver registered for the request's transaction. SendOptionsRequest stores the
 * receiver in UAInstanceContainer by transaction before transmitting. HandleResponse and the
 * transaction-error handler later look it up there by the response or by the failed request. An
 * answer yields a result built from the response, while a failed OPTIONS transaction yields an
 * empty, not-alive result.
 */
namespace Ozeki.VoIP
{
    using System;

    using Ozeki.Common;
    using Ozeki.Network;

    public class OptionsUAC : IUACExtension, IOptionsSenderUA
    {
        private MessageFactory _messageFactory;
        private IDialogContainer _dialogContainer;
        private UAInstanceContainer _uaContainer;
        private ITransactionContainer _transactionContainer;


        public OptionsUAC(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            // The handler stays attached for the object's lifetime. It receives errors from all
            // transactions and filters for OPTIONS itself.
            _transactionContainer.TransactionError += TransactionContainer_TransactionError;
        }


        public IUserAgentLayer UserAgent
        {
            get;
            set;
        }

        public bool CanHandleResponse(Response resp)
        {
            if (!SIPMessageUtils.IsResponse(resp, MethodType.Options))
                return false;

            return true;
        }

        public void HandleResponse(Response resp)
        {
            OptionsResult result = OptionsResultEx.CreateFromSIPMessage(resp);

            // The receiver comes from the registration made in SendOptionsRequest; when there is
            // none, the parsed result is dropped.
            IOptionsReceiver recv =
                _uaContainer.GetByTransaction<IOptionsReceiver>(resp);
            if (recv == null)
                return;

            recv.OnResponseReceived(result);
        }

        public bool SendOptionsRequest(IOptionsReceiver receiver, int cSeq, SIPAddress from, TransportInfo transportInfo)
        {
            // A null transport returns false and registers nothing.
            if (transportInfo == null)
                return false;

            Request req = _messageFactory.GenerateOptionsRequest(from, cSeq, transportInfo);
            _uaContainer.AddByTransaction(req, receiver);

            UserAgent.TransmitMessage(req);

            return true;
        }


        public bool SendMidDialogOptionsRequest(DialogID dialogID, TransportInfo transportInfo)
        {
            if (dialogID == null)
                return false;

            // Returns false for a null or unknown dialog. Unlike SendOptionsRequest, this path
            // registers no receiver for the transaction.
            ISIPDialog dialog = _dialogContainer.TryGetDialog(dialogID);
            if (dialog == null)
                return false;

            Request req = _messageFactory.GenerateMidDialogOptionsRequest(dialog, transportInfo);

            UserAgent.TransmitMessage(req);
            return true;
        }

        //If there is no answer for an OPTIONS request, a negative result is reported.
        void TransactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            Request req = e.Transaction.RequestMessage;
            if (req.RequestLine.Method.Type != MethodType.Options)
                return;

            IOptionsReceiver recv =
                _uaContainer.GetByTransaction<IOptionsReceiver>(req);
            if (recv == null)
                return;

            // A fresh OptionsResult has IsAlive false, empty lists and no status, which lets the
            // receiver tell a failed transaction from an answer.
            recv.OnResponseReceived(new OptionsResult());
        }
    }




}
