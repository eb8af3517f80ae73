using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Abstract client transaction.
    /// </summary>
    public abstract class ClientTransaction : AbstractTransaction, System.IDisposable
    {
        /// <summary>
        /// Client transaction instance to initialize transaction.
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="req"></param>
        /// <param name="lowerProtocolLayer"></param>
        /// <param name="upperProtocolLayer"></param>
        /// <param name="unreliable"></param>
        /// <param name="inviteMode"></param>
        internal ClientTransaction(MessageFactory mf, Request req, ISIPProtocolLayer lowerProtocolLayer,
                ISIPProtocolLayer upperProtocolLayer, bool unreliable, bool inviteMode) :
            base(mf, req, lowerProtocolLayer, upperProtocolLayer, unreliable, inviteMode, TransactionType.ClientTransaction)
        {
            // The client side always retransmits the original request.
            RetransmitMessage = req;

        }

        /// <summary>
        /// Process responses
        /// </summary>
        /// <param name="msg"></param>
        internal override void HandleReceivedResponse(Response msg)
        {
            if (CurrentState != null)
            {
                CurrentState.ResponseReceived(msg);
            }
        }

        /// <summary>
        /// Client transactions do not take requests; received requests are dropped.
        /// </summary>
        internal override void HandleReceivedRequest(Request req)
        {
        }

        /// <summary>
        /// True if response matches transaction
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        internal bool DoesMatchResponse(Response resp)
        {
            // A response matches when the top Via branches are equal and the CSeq methods
            // are equal. A missing Via or CSeq on either side means no match.
            Via viaResp = resp.GetFirstVia();
            Via viaReq = RequestMessage.GetFirstVia();
            if ((viaResp == null) || (viaReq == null))
            {
                return false;
            }
            if (!viaResp.Branch.Equals(viaReq.Branch))
            {
                return false;
            }
            else
            {
                CSeq reqCSeq = RequestMessage.CSeq;
                CSeq respCSeq = resp.CSeq;
                if ((respCSeq == null) || (reqCSeq == null))
                {
                    return false;
                }

                if (respCSeq.Method.Equals(reqCSeq.Method))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts transaction (CALLING state).
        /// </summary>
        public abstract override void Start();

        /// <summary>
        /// Initiates the transaction state to excecte it.
        /// ex. CALLING, TRYING, PROCEEDING
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        protected abstract override AbstractTransactionState CreateState(TransactionStates newState);
    }
}
