namespace Ozeki.VoIP
{
    /// <summary>
    /// Abstract client transaction state.
    /// </summary>
    internal abstract class ClientTransactionState : AbstractTransactionState
    {
        /// <summary>
        /// Starts the transaction state processing.
        /// Attempts to send request or process the responded events.
        /// </summary>
        public abstract override void Start();

        /// <summary>
        /// Excecutes the transaction state processing.
        /// Attempts to send request or process the event received.
        /// </summary>
        /// <param name="resp"></param>
        public abstract override void ResponseReceived(Response resp);

        /// <summary>
        /// Dispose method to dispose underlying timers and stop timing.
        /// </summary>
        public abstract override void Dispose();

        /// <summary>
        /// Client state must override this in order to satisfy property override.
        /// </summary>
        /// <param name="request"></param>
        public override void RequestReceived(Request request)
        {
        }

        /// <summary>
        /// Initialie client transaction state - also stores the current transaction being excecuted.
        /// </summary>
        /// <param name="transaction"></param>
        protected ClientTransactionState(ITransaction transaction)
            : base(transaction)
        {
        }
        /// <summary>
        /// Send ack message to the trasport layer.
        /// </summary>
        /// <param name="response"></param>
        public void OnSendAck(Response response)
        {
            Transaction.State_SendAck(response);
        }
    }
}
