/*
 * Sends and receives CANCEL for a call. The user-agent side identifies the pending request by its
 * TransactionID rather than by a dialog.
 */
namespace Ozeki.VoIP
{
    using System;
    
    public interface ICancelManager
    {
        event EventHandler<CancelRequestArgs> CancelReceived;

        bool SendCancel();

        bool SendCancel(CancelRequestArgs args);
    }

    public interface ICancelSenderUA
    {
        bool SendCancel(TransactionID transactionID, CancelRequestArgs args);
    }
}
