namespace Ozeki.VoIP
{
    /// <summary>
    /// Abstract transaction state.
    /// </summary>
    public abstract class AbstractTransactionState
    {
        /// <summary>
        /// Transaction state holder instance.
        /// </summary>
        protected ITransaction Transaction
        {
            // Set once by the constructor; states act only through this interface and never touch
            // the transaction class directly.
            get; private set;
        }
        /// <summary>
        /// Starts the transaction state processing.
        /// Can be overridden in case-sensitive states
        /// Attempts to send request or process the event received.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Excecutes the transaction state processing.
        /// Can be overridden in case-sensitive states
        /// Attempts to send request or process the event received.
        /// </summary>
        /// <param name="request"></param>
        public abstract void RequestReceived(Request request);

        /// <summary>
        /// Excecutes the transaction state processing.
        /// Can be overridden in case-sensitive states
        /// Attempts to send request or process the event received.
        /// </summary>
        /// <param name="resp"></param>
        public abstract void ResponseReceived(Response resp);

        /// <summary>
        /// Abstaract transaction instance.
        /// </summary>
        /// <param name="transaction"></param>
        protected AbstractTransactionState(ITransaction transaction)
        {
            Transaction = transaction;
        }

        /// <summary>
        /// msg defaults to null, which timeout callers rely on because they have no message to
        /// pass.
        /// </summary>
        public void OnInformTU(TransactionErrorInfo e, SIPMessage msg = null)
        {
            Transaction.State_InformTU(e, msg);
        }

        public void OnStateChange(TransactionStates e)
        {
            Transaction.State_StateChange(e);
        }

        public void OnRetransmit()
        {
            Transaction.State_Retransmit();
        }

        public void OnPassToTU(SIPMessage msg)
        {
            Transaction.State_PassToTU(msg);
        }

        public void OnSendToTransport(SIPMessage msg)
        {
            Transaction.State_SendToTransport(msg);
        }
        /// <summary>
        /// By default transport errors are ignored; only states that send something override this.
        /// </summary>
        internal virtual void OnTransportError(SIPMessage msg)
        {
        }
        /// <summary>
        /// Dispose method to dispose underlying timers and stop timing.
        /// </summary>
        public abstract void Dispose();
    }
}
