/*
 * Keeps track of SIP dialogs between an upper and a lower protocol layer. A message is handled
 * here if its UAS- or UAC-side DialogID is already stored, a registered extension claims it, or it
 * can create a dialog; any other message passes straight through. Stored dialogs get incoming
 * requests and responses, and see outgoing ones before they reach the lower layer. A new dialog is
 * built when an INVITE 1xx/2xx response with a To tag is sent or received, using the request held
 * by the matching transaction. Each stored dialog's events are wired back in: received messages go
 * up, sent messages go down, and failed transactions end the dialog.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Network;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Handles the Dialogs.
    /// </summary>
    public class DialogLayer : IDialogLayer, ISIPProtocolLayer, IDialogMessageHelper
    {
        /// <summary>
        /// Store keyed by DialogID and shared by every lookup here; incoming requests and outgoing
        /// responses are found by the UAS-side ID, outgoing requests and incoming responses by the
        /// UAC-side ID.
        /// </summary>
        IDialogContainer _dialogContainer;
        /// <summary>
        /// List of the DialogManagerExtension-s.
        /// </summary>
        List<IDialogManagerExtension> _extensions;
        ISIPTransportLayer _transportLayer;
        MessageFactory _messageFactory;
        ILog _logger;
        DialogFactory _dialogFactory;
        /// <summary>
        /// Gives the request behind a response's transaction when a dialog is created, and reports
        /// terminated transactions so failures can end dialogs.
        /// </summary>
        ITransactionContainer _transactionContainer;

        /// <summary>
        /// DialogManager constructor which initializes all the contained classes.
        /// </summary>
        /// <param name="container">The dependency container.</param>
        public DialogLayer(DependencyContainer container)
        {
            _dialogContainer = container.Resolve<IDialogContainer>();
            _extensions = new List<IDialogManagerExtension>();
            _messageFactory = container.Resolve<MessageFactory>();
            _transportLayer = container.Resolve<ISIPTransportLayer>();
            _dialogFactory = new DialogFactory();
            _logger = LogManager.GetLogger("SIP.DialogLayer");
            _transactionContainer = container.Resolve<ITransactionContainer>();
            // Subscribed for the layer's lifetime, so any failed transaction whose request maps to
            // a stored dialog can terminate it.
            _transactionContainer.TransactionTerminated += new EventHandler<GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>>>(TransactionContainer_TransactionTerminated);
        }

        /// <summary>
        /// Upper protocol layer.
        /// </summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        /// <summary>
        /// Lower protocol layer.
        /// </summary>
        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        #region SIPLayer implementation

        /// <summary>
        /// Handles single message received.
        /// </summary>
        /// <param name="msg">The message to handle.</param>
        public void HandleMessage(SIPMessage msg)
        {
            // Messages that no dialog and no extension claims, and that cannot create a dialog,
            // bypass the dialog logic entirely.
            if (!IsAppropriateMessage(msg))
            {
                ItsUpperLayer.HandleMessage(msg);
                return;
            }

            // Responses are never passed up directly here; they go up only through UACCreateDialog
            // or a dialog's MessageReceived event, so a claimed response that matches no dialog
            // and creates none stops in this layer.
            if (msg is Response)
            {
                HandleReceivedResponse(msg as Response);
            }
            else if (msg is Request)
            {
                // False means no UAS-side DialogID could be computed, so the request is left to
                // the upper layer.
                if (!HandleReceivedRequest(msg as Request))
                {
                    ItsUpperLayer.HandleMessage(msg as Request);
                }
            }
        }
        /// <summary>
        /// Transmits a single message.
        /// </summary>
        /// <param name="msg">The message to transmit.</param>
        public void TransmitMessage(SIPMessage msg)
        {
            // Dialog bookkeeping runs first, so a dialog made from an outgoing response is already
            // stored before the lower layer sends it; the message always goes down, claimed or
            // not.
            if (IsAppropriateMessage(msg))
            {
                HandleTransmitMessage2(msg);
            }
            ItsLowerLayer.TransmitMessage(msg);
        }
        #endregion SIPLayer implementation

        /// <summary>
        /// Registers a new DialogManagerExtension for dialog handling.
        /// </summary>
        /// <param name="factory">The AbstractExtensionFactory to create DialogManagerExtension objects.</param>
        public void RegisterExtension(AbstractExtensionFactory factory)
        {
            IDialogManagerExtension extension = factory.CreateDialogManagerExtension(this);
            // An extension factory may decline by returning null; registration order is the order
            // extensions are asked, and the first true answer wins in each query below.
            if (extension == null)
            {
                return;
            }
            _extensions.Add(extension);
        }

        #region IDialogMessageHelper

        /// <see cref="IDialogMessageHelper"/>
        public bool IsAppropriateMessage(SIPMessage msg)
        {
            // The UAS-side ID is tried first, then the UAC-side ID; matching either one stored
            // dialog is enough.
            DialogID ID = DialogID.UASCalculateFromSIPMessage(msg);
            if (ID != null && _dialogContainer.Contains(ID))
            {
                return true;
            }

            ID = DialogID.UACCalculateFromSIPMessage(msg);
            if (ID != null && _dialogContainer.Contains(ID))
            {
                return true;
            }

            // Extensions are asked before the dialog-creation tests, so an extension can claim
            // messages that match no stored dialog.
            if (IsAppropriateMessageExtension(msg))
            {
                return true;
            }

            if (msg is Request)
            {
                Request req = msg as Request;
                if (DoesCreateDialog(req))
                {
                    return true;
                }
            }
            else if (msg is Response)
            {
                Response resp = msg as Response;
                if (DoesCreateDialog(resp))
                {
                    return true;
                }
            }

            return false;
        }

        bool IsAppropriateMessageExtension(SIPMessage msg)
        {
            if (_extensions.Count == 0)
            {
                return false;
            }

            foreach (var e in _extensions)
            {
                if (e.IsAppropriateMessage(msg))
                {
                    return true;
                }
            }

            return false;
        }

        /// <see cref="IDialogMessageHelper"/>
        public bool DoesCreateDialog(Response resp)
        {
            // Only INVITE 1xx or 2xx responses that carry a To tag qualify. For example, a 180
            // with a To tag returns true, while a 100 with no To tag falls through to the
            // extensions.
            if (resp.CSeq.Method.Type == MethodType.Invite)
            {
                if (SIPMessageUtils.IsMessage1xx(resp) || SIPMessageUtils.IsMessage2xx(resp))
                {
                    if (resp.To != null && resp.To.TagParam != null)
                    {
                        return true;
                    }
                }
            }

            foreach (var e in _extensions)
            {
                if (e.DoesEstablishDialog(resp))
                {
                    return true;
                }
            }

            return false;

        }
        /// <see cref="IDialogMessageHelper"/>
        public bool DoesCreateDialog(Request req)
        {
            // Any INVITE qualifies here; INVITEs inside an existing dialog are already matched
            // earlier by IsAppropriateMessage.
            if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
            {
                return true;
            }
            if (_extensions.Count > 0)
            {
                foreach (var e in _extensions)
                {
                    if (e.DoesCreateDialog(req))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <see cref="IDialogMessageHelper"/>
        public bool IsTargetRefreshRequest(MethodType method)
        {
            // INVITE is always a target refresh; other methods count only if an extension says so.
            if (method == MethodType.Invite)
            {
                return true;
            }
            foreach (var e in _extensions)
            {
                if (e.IsTargetRefreshRequest(method))
                {
                    return true;
                }
            }
            return false;
        }
        /// <see cref="IDialogMessageHelper"/>
        public Response GenerateResponse(Request req, ResponseCodes code, string reason = null)
        {
            return _messageFactory.GenerateResponse(req, (int)code, reason);
        }
        /// <see cref="IDialogMessageHelper"/>
        public bool IsTerminateRequest(SIPMessage message)
        {
            if (message is Response)
            {
                Response resp = message as Response;
                // A 2xx whose CSeq method is BYE ends the dialog; a non-2xx BYE response or a BYE
                // request counts only if an extension says so.
                if (SIPMessageUtils.IsMessage2xx(resp) && (resp.CSeq.Method.Type == MethodType.Bye))
                {
                    return true;
                }
            }
            foreach (var e in _extensions)
            {
                if (e.IsDialogTerminateRequest(message))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion IDialogMessageHelper

        /// <summary>
        /// Messages that are neither Request nor Response are ignored.
        /// </summary>
        private void HandleTransmitMessage2(SIPMessage msg)
        {
            if (msg is Request)
            {
                HandleTransmitRequest(msg as Request);
                return;
            }
            if (msg is Response)
            {
                HandleTransmitResponse(msg as Response);
                return;
            }
        }

        // RFC 3261 12.2.1.1 Generating the Request
        void HandleTransmitRequest(Request req)
        {
            // Only existing dialogs are updated. An outgoing request never creates a dialog here,
            // because the UAC dialog is created later from its response.
            DialogID id = DialogID.UACCalculateFromSIPMessage(req);
            if (id != null)
            {
                var dialog = _dialogContainer.TryGetDialog(id);
                if (dialog != null)
                {
                    dialog.HandleTransmitRequest(req);
                }
            }
        }

        // RFC 3261 12.1.2 UAS behavior
        void HandleTransmitResponse(Response resp)
        {
            // An existing dialog sees the response first. Otherwise a qualifying response, such as
            // a 200 to an INVITE with a To tag, creates the UAS dialog from its transaction's
            // request.
            DialogID id = DialogID.UASCalculateFromSIPMessage(resp);
            if (id == null)
            {
                return;
            }

            var dialog = _dialogContainer.TryGetDialog(id);
            if (dialog != null)
            {
                dialog.HandleTransmitResponse(resp);
                return;
            }

            if (DoesCreateDialog(resp))
            {
                UASCreateDialog(resp);
            }
        }

        // RFC 3261 12.1.1 UAC behavior
        void HandleReceivedResponse(Response resp)
        {
            // Same pattern as the transmit side, but with the UAC-side ID, because this side sent
            // the request.
            DialogID id = DialogID.UACCalculateFromSIPMessage(resp);
            if (id == null)
            {
                return;
            }

            var dialog = _dialogContainer.TryGetDialog(id);
            if (dialog != null)
            {
                dialog.HandleReceivedResponse(resp);
                return;
            }

            if (DoesCreateDialog(resp))
            {
                UACCreateDialog(resp);
            }
        }

        // RFC 3261 12.1.2 UAS behavior
        bool HandleReceivedRequest(Request req)
        {
            // A null ID returns false so that HandleMessage passes the request up unchanged.
            DialogID id = DialogID.UASCalculateFromSIPMessage(req);
            if (id == null)
            {
                return false;
            }

            var dialog = _dialogContainer.TryGetDialog(id);
            if (dialog != null)
            {
                dialog.HandleReceivedRequest(req);
                return true;
            }

            // A request whose ID matches no stored dialog gets a 481 reply. It is sent through
            // TransmitMessage so the dialog bookkeeping also sees the reply, and true keeps the
            // request from going up.
            Response response = _messageFactory.GenerateResponse(req, 481);
            TransmitMessage(response);
            return true;
        }

        // RFC 3261 12.1.1 UAC behavior
        void UACCreateDialog(Response resp)
        {
            // Without a live transaction there is no original request, so no dialog is created and
            // the response is not passed up.
            TransactionID ID = TransactionID.GetTransactionID(resp);
            var t = _transactionContainer.GetTransaction(ID);
            if (t == null)
            {
                return;
            }

            Request req = t.RequestMessage;
            // An original request that already had a To tag was sent inside a dialog, so only log
            // code 31002 is written and no dialog is built.
            if (req.To.TagParam != null)
            {
                // this should not happen
                LogManager.LogWithCode(_logger, 31002, ID);
                return;
            }

            // The factory may return null; then nothing is stored and the response is not passed
            // up either.
            var dialog = _dialogFactory.CreateDialog(SIPDialogSide.UAC, req, resp, this);
            if (dialog == null)
            {
                return;
            }

            AddDialog(dialog);
            // Passed up here because HandleMessage never passes responses up itself.
            ItsUpperLayer.HandleMessage(resp);
        }

        // RFC 3261 12.1.2 UAS behavior
        void UASCreateDialog(Response resp)
        {
            TransactionID ID = TransactionID.GetTransactionID(resp);
            var t = _transactionContainer.GetTransaction(ID);
            if (t == null)
            {
                return;
            }

            Request req = t.RequestMessage;
            // Unlike the UAC path, nothing is passed up, because this response is outgoing and
            // continues down from TransmitMessage.
            var dialog = _dialogFactory.CreateDialog(SIPDialogSide.UAS, req, resp, this);
            if (dialog == null)
            {
                return;
            }

            AddDialog(dialog);
        }

        /// <summary>
        /// The handlers are attached before the dialog is stored, so the dialog's events are wired
        /// before lookups can reach it.
        /// </summary>
        void AddDialog(ISIPDialog dialog)
        {
            dialog.Terminated += new EventHandler<DialogTerminatedArgs>(dialog_Terminated);
            dialog.MessageReceived += new EventHandler<SIPMessage>(dialog_MessageReceived);
            dialog.MessageSent += new EventHandler<SIPMessage>(dialog_MessageSent);
            dialog.RemoteTransportChanged += new EventHandler<DialogTransportChangedEventArgs>(dialog_RemoteTransportChanged);
            _dialogContainer.TryAdd(dialog);
        }

        #region Dialog event handling

        /// <summary>
        /// Detaches the four handlers attached in AddDialog, taking the dialog from the event args
        /// rather than from sender.
        /// </summary>
        void dialog_Terminated(object sender, DialogTerminatedArgs e)
        {
            ISIPDialog dialog = e.Dialog;
            dialog.Terminated -= new EventHandler<DialogTerminatedArgs>(dialog_Terminated);
            dialog.MessageReceived -= new EventHandler<SIPMessage>(dialog_MessageReceived);
            dialog.MessageSent -= new EventHandler<SIPMessage>(dialog_MessageSent);
            dialog.RemoteTransportChanged -= new EventHandler<DialogTransportChangedEventArgs>(dialog_RemoteTransportChanged);
        }

        /// <summary>
        /// Messages a dialog accepts are passed up from here.
        /// </summary>
        void dialog_MessageReceived(object sender, SIPMessage e)
        {
            ItsUpperLayer.HandleMessage(e);
        }

        /// <summary>
        /// Messages a dialog originates go through TransmitMessage, so the dialog bookkeeping runs
        /// before the lower layer sends them.
        /// </summary>
        void dialog_MessageSent(object sender, SIPMessage e)
        {
            TransmitMessage(e);
        }
        #endregion Dialog event handling
        /// <summary>
        /// Eventhandling method for Remote transport changed event.
        /// </summary>
        /// <param name="sender">The object that triggered the method.</param>
        /// <param name="e">The event data.</param>
        void dialog_RemoteTransportChanged(object sender, DialogTransportChangedEventArgs e)
        {
            TransportInfo newTransport = e.NewTransportInfo;
            // Only a new UDP remote transport gets a transport created and connected; other
            // protocols are not acted on here.
            if (newTransport.Protocol == TransportType.Udp)
            {
                _transportLayer.CreateAndConnectTransport(newTransport);
            }

        }

        void TransactionContainer_TransactionTerminated(object sender, GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>> e)
        {
            AbstractTransaction t = e.Item.Item1;
            // Transactions that end without error never affect dialogs.
            if (t.TransactionError == TransactionErrorInfo.NO_ERROR)
            {
                return;
            }

            // The UAC-side ID of the failed request picks the dialog; a request with no such ID is
            // ignored.
            DialogID ID = DialogID.UACCalculateFromSIPMessage(t.RequestMessage);
            if (ID == null)
            {
                return;
            }

            DialogTerminationReason Reason = GetReason(t.TransactionError);
            ISIPDialog d = _dialogContainer.TryGetDialog(ID);
            if (d != null)
            {
                // A timeout ends the dialog only when the failed request's CSeq method token
                // equals the dialog's request method token. For example, an INVITE timing out in
                // an INVITE dialog ends it with Timeout, a timed-out request with another method
                // leaves it open, and a transport error ends it whatever the method.
                if (t.TransactionError == TransactionErrorInfo.TIMEOUT)
                {
                    if (t.RequestMessage.CSeq.Method.Token != d.RequestMessage.CSeq.Method.Token)
                    {
                        // receiving the timeout of a previous non-final invite transaction, should not terminate the dialog
                        return;
                    }
                }

                d.Terminate(Reason);
            }
        }

        /// <summary>
        /// TIMEOUT maps to Timeout and TRANSPORT_ERROR maps to ConnectionError; every other error
        /// maps to UnknownError.
        /// </summary>
        private DialogTerminationReason GetReason(TransactionErrorInfo error)
        {
            if (error == TransactionErrorInfo.TIMEOUT)
            {
                return DialogTerminationReason.Timeout;
            }

            if (error == TransactionErrorInfo.TRANSPORT_ERROR)
            {
                return DialogTerminationReason.ConnectionError;
            }

            return DialogTerminationReason.UnknownError;
        }
    }
}
