/*
 * Server non-INVITE transaction state once a provisional response exists. It passes further
 * responses from the transaction user on, moves to completed on any 200–699 final response, and
 * answers retransmitted requests with the latest provisional response. A lock serialises requests
 * and responses, and transport errors are reported to the user and terminate.
 */
namespace Ozeki.VoIP
{
    internal class SNonInviteProceedingState : ServerTransactionState
    {
        private readonly object _lockObj;
        private readonly Request _transRequest;
        private Response _lastProvisionalResponse;

        public SNonInviteProceedingState(ITransaction transaction, Request request) : base(transaction)
        {
            _transRequest = request;
            _lockObj = new object();
        }

        /// <summary>
        /// Entry needs no action; no timer runs in this state.
        /// </summary>
        public override void Start()
        {
            
        }

        public override void ResponseReceived(Response resp)
        {
            lock (_lockObj)
            {
                if (SIPMessageUtils.IsMessage1xx(resp))
                {
                    _lastProvisionalResponse = resp;
                    OnSendToTransport(resp);
                    return;
                }

                if (resp.StatusLine.StatusCode > 199 && resp.StatusLine.StatusCode < 700)
                {
                    OnSendToTransport(resp);
                    OnStateChange(TransactionStates.COMPLETED);
                }
            }
        }

        public override void RequestReceived(Request request)
        {
            lock (_lockObj)
            {
                if (DoesMatchRequest(_transRequest, request))
                {
                    // Null while no 1xx has passed through this state; until then retransmissions
                    // get no answer.
                    if (_lastProvisionalResponse != null)
                    {
                        OnSendToTransport(_lastProvisionalResponse);
                    }
                }
            }
        }

        internal override void OnTransportError(SIPMessage msg)
        {
            OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
            OnStateChange(TransactionStates.TERMINATED);
        }

        public override void Dispose()
        {
        }
    }
}
