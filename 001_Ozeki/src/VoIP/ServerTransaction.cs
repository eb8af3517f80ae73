namespace Ozeki.VoIP
{
    /// <summary>
    /// Abstract server transaction.
    /// </summary>
    public abstract class ServerTransaction : AbstractTransaction, System.IDisposable
    {
        /// <summary>
        /// Abtract class for server transaction
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="req"></param>
        /// <param name="lowerProtocolLayer"></param>
        /// <param name="upperProtocolLayer"></param>
        /// <param name="unreliable"></param>
        /// <param name="inviteMode"></param>
        internal ServerTransaction(MessageFactory mf, Request req,
                ISIPProtocolLayer lowerProtocolLayer, ISIPProtocolLayer upperProtocolLayer,
                bool unreliable, bool inviteMode) :
            base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, inviteMode, TransactionType.ServerTransaction)
        {
        }

        /// <summary>
        /// Process responses
        /// </summary>
        /// <param name="msg"></param>
        internal override void HandleReceivedResponse(Response msg)
        {
            // For server transactions, "received" responses come from the TU. Storing each one
            // makes the latest response the thing State_Retransmit resends.
            RetransmitMessage = msg; //Needed for limiting sip response retransmits
            if (CurrentState != null)
            {
                CurrentState.ResponseReceived(msg);
            }
        }

        internal override void HandleReceivedRequest(Request req)
        {
            // Requests reach only server states; the cast to ServerTransactionState skips
            // TerminatedState.
            ServerTransactionState s = CurrentState as ServerTransactionState;
            if (s != null)
                s.RequestReceived(req);
        }

        protected abstract override AbstractTransactionState CreateState(TransactionStates newState);

        public abstract override void Start();
    }
}
