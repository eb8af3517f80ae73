/*
 * Turns transaction and dialog container events into notifications on the matching SIP call,
 * subscribing to all four events in the constructor. When a dialog is added, the pending call
 * registered for its ID becomes active and receives the dialog. Abnormal termination of an INVITE
 * dialog becomes a CallError with a short reason text. INVITE and REFER transaction terminations,
 * and transaction errors of any method, are passed straight to the call that owns the request.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A component which listens to call setup events and calls <see cref="IBaseSIPCall.OnErrorOccurred"/> if there is an error with a call setup
    /// based on it's type it creates the correct <see cref="CallError"/>.
    /// </summary>
    public class CallErrorHandler
    {
        private SIPCallContainer _callContainer;
        private IDialogContainer _dialogContainer;
        private ITransactionContainer _transactionContainer;
        private CallHelper _callHelper;

        /// <summary>
        /// Instantiates a new <see cref="CallErrorHandler"/>.
        /// </summary>
        /// <param name="container">A DependencyContainer instance.</param>
        public CallErrorHandler(DependencyContainer container)
        {
            this._dialogContainer = container.Resolve<IDialogContainer>();
            this._transactionContainer = container.Resolve<ITransactionContainer>();
            this._callContainer = container.Resolve<SIPCallContainer>();
            this._callHelper = container.Resolve<CallHelper>();

            this._transactionContainer.TransactionError += TransactionContainer_TransactionError;
            this._transactionContainer.TransactionTerminated += TransactionContainer_TransactionTerminated;

            this._dialogContainer.DialogAdded += DialogContainer_DialogAdded;
            this._dialogContainer.DialogTerminated += DialogContainer_DialogTerminated;
        }

        private void DialogContainer_DialogAdded(object sender, GenericEventArgs<ISIPDialog> e)
        {
            // MoveToActiveCall yields null when no pending call matches the dialog ID, and the new
            // dialog is then ignored.
            var sipCall = this._callContainer.MoveToActiveCall(e.Item.DialogID);
            if(sipCall == null)
            {
                return;
            }

            sipCall.SetDialog(e.Item);
        }

        private void DialogContainer_DialogTerminated(object sender, DialogTerminatedArgs e)
        {
            ISIPDialog dialog = e.Dialog;

            // Only INVITE dialogs belong to calls; dialogs created by other methods are ignored.
            if (!SIPMessageUtils.IsRequest(dialog.RequestMessage, MethodType.Invite))
            {
                return;
            }

            if (e.TerminationReason == DialogTerminationReason.Normal)
            {
                return; //This error is normal.
            }

            var sipCall = this._callContainer.TryGetActiveCall(dialog.DialogID);
            if(sipCall == null)
            {
                return;
            }

            // Reasons without a mapping give null and are not reported to the call.
            CallErrorEventArgs args = GetCallError(e.TerminationReason);
            if (args == null)
            {
                return;
            }

            sipCall.OnErrorOccurred(args.CallError, args.Reason);
        }

        private void TransactionContainer_TransactionTerminated(object sender, GenericEventArgs<OzTuple<AbstractTransaction, TransactionTermination>> e)
        {
            AbstractTransaction transaction = e.Item.Item1;
            // Only INVITE and REFER transaction ends are forwarded; the call gets the request and
            // the termination kind.
            if (!SIPMessageUtils.IsRequest(transaction.RequestMessage, MethodType.Invite) && !SIPMessageUtils.IsRequest(transaction.RequestMessage, "REFER"))
            {
                return;
            }

            var sipCall = this._callHelper.GetCall(transaction.RequestMessage);
            if (sipCall == null)
            {
                return;
            }

            sipCall.OnTransactionTerminated(transaction.RequestMessage, e.Item.Item2);
        }

        private void TransactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            // Unlike terminations, errors are forwarded for every method whose request belongs to
            // a call.
            var sipCall = this._callHelper.GetCall(e.Transaction.RequestMessage);
            if (sipCall == null)
            {
                return;
            }

            sipCall.OnTransactionError(e.Transaction.RequestMessage);
        }

        /// <summary>
        /// Normal and any reason not listed give null, so DialogContainer_DialogTerminated reports
        /// nothing for them.
        /// </summary>
        private CallErrorEventArgs GetCallError(DialogTerminationReason reason)
        {
            switch (reason)
            {
                case DialogTerminationReason.Timeout:
                    return new CallErrorEventArgs(CallError.NoResponse, "Request timed out");
                case DialogTerminationReason.ConnectionError:
                    return new CallErrorEventArgs(CallError.ConnectionError, "Connection lost");
                case DialogTerminationReason.UnknownError:
                    return new CallErrorEventArgs(CallError.UnknownError, "Unexpected error");
                default:
                    return null;
            }
        }
    }
}
