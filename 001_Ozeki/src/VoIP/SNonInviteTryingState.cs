/*
 * First state of a server non-INVITE transaction. Start arms a one-shot 32-second timeout and
 * passes the request to the transaction user, and the user's first response picks the next state:
 * 1xx leads to proceeding, 200–699 to completed. If no response comes in time the transaction
 * terminates, with a timeout reported unless the request is an ACK.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class SNonInviteTryingState : ServerTransactionState
    {
        private readonly Request _transRequest;
        private readonly System.Timers.Timer _timeOutTimer;
        /// <summary>
        /// Milliseconds, as the timer interval expects.
        /// </summary>
        const int TIMEOUT_INTERVAL_MSEC = 32000;

        public SNonInviteTryingState(ITransaction transaction, Request request) : base(transaction)
        {
            _transRequest = request;
            _timeOutTimer = new System.Timers.Timer(TIMEOUT_INTERVAL_MSEC);
            _timeOutTimer.AutoReset = false;
            _timeOutTimer.Elapsed += TimeOutTimer_Elapsed;
        }

        public override void Start()
        {
            _timeOutTimer.Start();
            OnPassToTU(_transRequest);
        }

        public override void ResponseReceived(Response resp)
        {
            // Received a provisional response
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                OnSendToTransport(resp);
                OnStateChange(TransactionStates.PROCEEDING);
                return;
            }

            // Received a final response
            if (resp.StatusLine.StatusCode > 199 && resp.StatusLine.StatusCode < 700)
            {
                OnSendToTransport(resp);
                OnStateChange(TransactionStates.COMPLETED);
                return;
            }
        }

        public override void RequestReceived(Request request)
        {
            if (DoesMatchRequest(_transRequest, request))
            {
                // Only a matching ACK is passed up; other retransmissions are dropped because no
                // response exists yet to resend.
                if (SIPMessageUtils.IsRequest(request, MethodType.Ack))
                {
                    OnPassToTU(request);
                }
            }
        }

        public override void Dispose()
        {
            if (_timeOutTimer != null)
            {
                if (_timeOutTimer.Enabled)
                {
                    _timeOutTimer.Stop();
                }

                _timeOutTimer.Elapsed -= TimeOutTimer_Elapsed;
                _timeOutTimer.Dispose();
            }
        }

        private void TimeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // An ACK never gets a response, so its expiry is a normal end rather than an error to
            // report.
            if (!SIPMessageUtils.IsRequest(_transRequest, MethodType.Ack))
            {
                OnInformTU(TransactionErrorInfo.TIMEOUT);
            }

            OnStateChange(TransactionStates.TERMINATED);
        }
    }
}
