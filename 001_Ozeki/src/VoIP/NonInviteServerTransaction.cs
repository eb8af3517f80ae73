/*
 * Runs the server side of a non-INVITE transaction through TRYING, PROCEEDING, COMPLETED and
 * TERMINATED, and remembers the last response it sent so that the COMPLETED state can be given it.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class NonInviteServerTransaction : ServerTransaction
    {
        /// <summary>
        /// Updated on every send; null if the last message sent was not a Response.
        /// </summary>
        private Response _lastResponse;

        internal NonInviteServerTransaction(
            MessageFactory mf, 
            Request req, 
            ISIPProtocolLayer lowerProtocolLayer,
            ISIPProtocolLayer upperProtocolLayer,
            bool unreliable)
            : base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, false)
        {
            LogManager.LogWithCode(Logger, 30511, new object[]{});
        }

        public override void Start()
        {
            NextState(TransactionStates.TRYING);
        }

        protected override AbstractTransactionState CreateState(TransactionStates newState)
        {
            AbstractTransactionState res = null;
            switch (newState)
            {
                case TransactionStates.TRYING:
                    res = new SNonInviteTryingState(this, RequestMessage);
                    break;
                case TransactionStates.PROCEEDING:
                    res = new SNonInviteProceedingState(this, RequestMessage);
                    break;
                case TransactionStates.COMPLETED:
                    // The value is read when the state is created, so a response sent after this
                    // transition is not seen by this COMPLETED state.
                    res = new SNonInviteCompletedState(this, RequestMessage,
                        _lastResponse, T1, Unreliable);
                    break;
                case TransactionStates.TERMINATED:
                    res = new TerminatedState(this);
                    break;
            }
            return res;
        }

        protected override void SendMessageToTransport(SIPMessage msg)
        {
            Response resp = msg as Response;
            // The as cast yields null for requests, which then clears _lastResponse.
            _lastResponse = resp;
            base.SendMessageToTransport(msg);
        }
    }
}
