/*
 * Runs the client side of a non-INVITE transaction through TRYING, PROCEEDING, COMPLETED and
 * TERMINATED, creating a fresh state object with its own timers on each transition.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Instantiating existing non invite client transaction.
    /// </summary>
    internal class NonInviteClientTransaction : ClientTransaction
    {
        /// <summary>
        /// Non Invite client transaction instance.
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="req"></param>
        /// <param name="lowerProtocolLayer"></param>
        /// <param name="upperProtocolLayer"></param>
        /// <param name="unreliable"></param>
        internal NonInviteClientTransaction(
            MessageFactory mf,
            Request req,
            ISIPProtocolLayer lowerProtocolLayer,
            ISIPProtocolLayer upperProtocolLayer,
            bool unreliable)
            : base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, false)
        {
            LogManager.LogWithCode(Logger, 30509, new object[] { });
        }

        public override void Start()
        {
            // TRYING's Start sends the request for the first time.
            NextState(TransactionStates.TRYING);
        }

        protected override AbstractTransactionState CreateState(TransactionStates newState)
        {
            AbstractTransactionState res = null;
            switch (newState)
            {
                case TransactionStates.TRYING:
                    // T1, T2 and T4 are uint values copied into each state when it is built, so
                    // later changes do not reach a state that is already running; the defaults are
                    // 500, 4000 and 5000 ms.
                    res = new CNonInviteTryingState(this, T1, T2, Unreliable);
                    break;
                case TransactionStates.PROCEEDING:
                    // PROCEEDING gets the same T1 and T2, so its timers start again from their
                    // initial values.
                    res = new CNonInviteProceedingState(this, T1, T2, Unreliable);
                    break;
                case TransactionStates.COMPLETED:
                    // COMPLETED needs only T4, for timer K.
                    res = new CNonInviteCompletedState(this, T4, Unreliable);
                    break;
                case TransactionStates.TERMINATED:
                    res = new TerminatedState(this);
                    break;
            }
            return res;
        }
    }
}
