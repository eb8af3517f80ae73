/*
 * Server non-INVITE transaction state after the final response. It resends that response whenever
 * the request is retransmitted, and it ends the transaction when timer J expires, or at once on a
 * reliable transport. Transport errors are reported to the transaction user and also terminate.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class SNonInviteCompletedState : ServerTransactionState
    {
        private readonly Response _finalResponse;
        private readonly System.Timers.Timer _timerJ;
        private readonly Request _transRequest;

        public SNonInviteCompletedState(ITransaction transaction, Request request, Response finalResponse, uint t1, bool unreliable) : base(transaction)
        {
            _transRequest = request;
            _finalResponse = finalResponse;
            if (unreliable)
            {
                // Timer J waits 64 × T1, e.g. 32000 ms for T1 = 500, and fires once.
                _timerJ = new System.Timers.Timer(64 * t1);
                _timerJ.AutoReset = false;
                _timerJ.Elapsed += TimerJ_Elapsed;
            }
        }

        public override void Start()
        {
            if (_timerJ != null)
            {
                _timerJ.Start();
                return;
            }

            // Reliable transports do not retransmit requests, so no wait is needed.
            OnStateChange(TransactionStates.TERMINATED);
        }

        public override void ResponseReceived(Response resp)
        {
            //Ignore it
        }

        public override void RequestReceived(Request request)
        {
            // Matching uses the base class's DoesMatchRequest, not Equals as the INVITE completed
            // state does.
            if (DoesMatchRequest(_transRequest, request))
            {
                OnSendToTransport(_finalResponse);
                return;
            }

            // Ignore in any other case
        }

        internal override void OnTransportError(SIPMessage msg)
        {
            OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
            OnStateChange(TransactionStates.TERMINATED);
        }

        public override void Dispose()
        {
            if (_timerJ != null)
            {
                if (_timerJ.Enabled)
                {
                    _timerJ.Stop();
                }

                _timerJ.Elapsed -= TimerJ_Elapsed;
                _timerJ.Dispose();
            }
        }

        private void TimerJ_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnStateChange(TransactionStates.TERMINATED);
        }
    }
}
