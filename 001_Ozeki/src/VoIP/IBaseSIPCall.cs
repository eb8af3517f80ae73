/*
 * Describes a SIP call as seen by the lower protocol layers: it is identified by a confirmed or
 * pending dialog ID, holds basic call information and a nonce, hands out typed managers, and is
 * given its dialog, transaction outcomes, authentication results and errors.
 */
namespace Ozeki.VoIP
{
    public interface ICallIdentifier
    {
        DialogID DialogID { get; set; }
        PendingDialogID PendingDialogID { get; set; }
    }
    
    public interface IBaseSIPCall : ICallIdentifier
    {
        SIPCallBasicInfo BasicInfo { get; }

        string Nonce { get; set; }

        T GetManager<T>() where T : class;

        void SetDialog(ISIPDialog dialog);

        void OnTransactionTerminated(Request request, TransactionTermination transactionTermination);

        void OnTransactionError(Request request);

        void OnOutgoingRequestAuthenticated(AuthRequestEventArgs e);
        
        void OnErrorOccurred(CallError callError, string reason);
    }
}
