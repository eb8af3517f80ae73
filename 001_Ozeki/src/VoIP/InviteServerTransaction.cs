/*
 * Runs the server side of an INVITE transaction: it starts in PROCEEDING and builds a new state
 * object for each transition, handing each one the request, timer values and transport reliability
 * it needs.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class InviteServerTransaction : ServerTransaction
    {
        internal InviteServerTransaction(
            MessageFactory mf, 
            Request req, 
            ISIPProtocolLayer lowerProtocolLayer,
            ISIPProtocolLayer upperProtocolLayer,
            bool unreliable)
            : base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, true)
        {
            LogManager.LogWithCode(Logger, 30510, new object[]{});
        }

        public override void Start()
        {
            // Server INVITE transactions skip TRYING; PROCEEDING is the first state.
            NextState(TransactionStates.PROCEEDING);
        }

        protected override AbstractTransactionState CreateState(TransactionStates newState)
        {
            AbstractTransactionState res = null;
            // Only these five states are built; any other value leaves res null.
            switch (newState)
            {
                case TransactionStates.PROCEEDING:
                    res = new SInviteProceedingState(this, RequestMessage, ItsMessageFactory);
                    break;
                case TransactionStates.COMPLETED:
                    res = new SInviteCompletedState(this, RequestMessage, T1, T2, Unreliable);
                    break;
                case TransactionStates.CONFIRMED:
                    // CONFIRMED takes T4, 5000 ms by default.
                    res = new SInviteConfirmedState(this, T4, Unreliable);
                    break;
                case TransactionStates.ACCEPTED:
                    // ACCEPTED takes T1; its timer L runs for 64 * T1.
                    res = new SInviteAcceptedState(this, T1);
                    break;
                case TransactionStates.TERMINATED:
                    res = new TerminatedState(this);
                    break;
            }
            return res;
        }

    }
}
