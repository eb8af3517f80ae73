/*
 * Server INVITE transaction state while the request is being handled. On Start it sends 100 Trying
 * and hands the request to the transaction user, then passes the user's responses to the
 * transport. The latest provisional response is remembered and resent when the request is
 * retransmitted; a 2xx moves to accepted and a 300–699 to completed. One lock serialises incoming
 * requests and responses, so a retransmission never meets a half-updated last response.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class SInviteProceedingState : ServerTransactionState
    {
        private readonly MessageFactory _messageFactory;
        private readonly object _lockObj;
        private Response _lastProvisionalResponse;
        private readonly Request _request;

        public SInviteProceedingState(ITransaction transaction, Request request, MessageFactory messageFactory)
            : base(transaction)
        {
            _request = request;
            _messageFactory = messageFactory;
            _lockObj = new object();
        }

        public override void Start()
        {
            var trying = GenerateResponse100Trying();

            // Becomes the response resent for retransmitted requests until a later 1xx replaces
            // it.
            _lastProvisionalResponse = trying;
            OnSendToTransport(trying);
            OnPassToTU(_request);
        }

        public override void RequestReceived(Request request)
        {
            lock (_lockObj)
            {
                // Null only before Start has stored 100 Trying; such requests are dropped.
                if (_lastProvisionalResponse == null)
                {
                    return;
                }

                if (DoesMatchRequest(_request, request))
                {
                    OnSendToTransport(_lastProvisionalResponse);
                }
            }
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

                if (SIPMessageUtils.IsMessage2xx(resp))
                {
                    OnSendToTransport(resp);
                    OnStateChange(TransactionStates.ACCEPTED);
                    return;
                }

                // Codes outside these ranges, e.g. 700, are neither sent nor change the state.
                if (resp.StatusLine.StatusCode > 299 && resp.StatusLine.StatusCode < 700)
                {
                    OnSendToTransport(resp);
                    OnStateChange(TransactionStates.COMPLETED);
                }
            }
        }

        internal override void OnTransportError(SIPMessage msg)
        {
            OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
        }

        public override void Dispose()
        {
        }

        #region Private Methods

        private void TimeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnInformTU(TransactionErrorInfo.TIMEOUT, null);
            OnStateChange(TransactionStates.TERMINATED);
        }

        internal Response GenerateResponse100Trying()
        {
            return _messageFactory.GenerateResponse(_request, 100);
        }

        #endregion Private Methods
    }
}
