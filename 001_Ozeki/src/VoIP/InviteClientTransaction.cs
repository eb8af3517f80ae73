using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Invite client transaction initialize.
    /// </summary>
    internal class InviteClientTransaction : ClientTransaction
    {
        /// <summary>
        /// Invite client transaction instance to initialize transaction.
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="req"></param>
        /// <param name="lowerProtocolLayer"></param>
        /// <param name="upperProtocolLayer"></param>
        /// <param name="unreliable"></param>
        internal InviteClientTransaction(
            MessageFactory mf,
            Request req,
            ISIPProtocolLayer lowerProtocolLayer,
            ISIPProtocolLayer upperProtocolLayer,
            bool unreliable)
            : base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, true)
        {
            // Each transaction type logs its creation with its own code (30508 to 30511).
            LogManager.LogWithCode(Logger, 30508, new object[] { });
        }

        /// <summary>
        /// Starts the transaction state cycle.
        /// first state is CALLING.
        /// </summary>
        public override void Start()
        {
            // INVITE client transactions always begin in CALLING, which sends the request at once.
            NextState(TransactionStates.CALLING);
        }

        /// <summary>
        /// Initiates the transaction state to excecte it.
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        protected override AbstractTransactionState CreateState(TransactionStates newState)
        {
            // A state with no case here yields null, and NextState would then fail on Start. Only
            // the five states listed are valid.
            AbstractTransactionState res = null;
            switch (newState)
            {
                case TransactionStates.CALLING:
                    res = new CInviteCallingState(this, T1, Unreliable);
                    break;
                case TransactionStates.PROCEEDING:
                    res = new CInviteProceedingState(this);
                    break;
                case TransactionStates.COMPLETED:
                    res = new CInviteCompletedState(this, Unreliable);
                    break;
                case TransactionStates.ACCEPTED:
                    res = new CInviteAcceptedState(this, T1);
                    break;
                case TransactionStates.TERMINATED:
                    res = new TerminatedState(this);
                    break;
            }
            return res;
        }

        /// <summary>
        /// Generate an ACK message to be sent.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        protected Request GenerateACK(Response resp)
        {
            // Same construction as the shared State_SendAck path.
            return ItsMessageFactory.ClientTransactionCreateACKRequest(RequestMessage, resp);
        }

    }
}
