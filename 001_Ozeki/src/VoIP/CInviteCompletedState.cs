/*
 * Holds the COMPLETED state of an INVITE client transaction after a 300–699 final response:
 * retransmitted final responses are acknowledged again, and timer D decides when the transaction
 * ends.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CInviteCompletedState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerD;
        public CInviteCompletedState(ITransaction transaction, bool unreliable) :
            base(transaction)
        {
            /*	Timer D is set to 32 seconds for unreliable transports, and zero seconds for reliable transports.*/
            if (unreliable == true)
            {
                // Timer D waits 32000 ms, independent of T1, so that retransmitted final responses
                // on unreliable transports are still absorbed.
                _timerD = new System.Timers.Timer(32000);
                _timerD.AutoReset = false;
                _timerD.Elapsed += TimerD_Elapsed;
            }
        }

        public override void Start()
        {
            if (_timerD != null)
            {
                _timerD.Start();
            }
            else
            {
                // On reliable transports there is nothing to wait for, so the transaction moves
                // straight to TERMINATED from within this Start call.
                OnStateChange(TransactionStates.TERMINATED);
            }
        }

        public override void ResponseReceived(Response resp)
        {
            int code = resp.StatusLine.StatusCode;
            if ((code > 299) && (code < 700))
            {
                // Only the ACK is resent; the response is not passed to the TU again, because the
                // earlier state already delivered it.
                OnSendAck(resp);
                return;
            }
        }

        internal override void OnTransportError(SIPMessage msg)
        {
            OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
            OnStateChange(TransactionStates.TERMINATED);
        }

        public override void Dispose()
        {
            if (_timerD != null)
            {
                if (_timerD.Enabled)
                {
                    _timerD.Stop();
                }
                _timerD.Elapsed -= TimerD_Elapsed;
                _timerD.Dispose();
            }
        }

        private void TimerD_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnStateChange(TransactionStates.TERMINATED);
        }
    }
}
