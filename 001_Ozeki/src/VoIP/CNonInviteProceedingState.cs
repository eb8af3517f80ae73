/*
 * Holds the PROCEEDING state of a non-INVITE client transaction after a provisional response. On
 * unreliable transports timer E keeps resending the request at a fixed T2 pace, timer F bounds the
 * wait with a timeout, and any final response from 200 to 699 moves the transaction to COMPLETED.
 * The timer callbacks and Dispose share _timerLock and the _timerDisposed flag, so a callback
 * queued before Dispose does nothing.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CNonInviteProceedingState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerE;
        private readonly System.Timers.Timer _timerF;
        private readonly uint _t1;
        private readonly uint _t2;
        private readonly object _timerLock;
        private bool _timerDisposed;

        public CNonInviteProceedingState(
            ITransaction transaction,
            uint t1, uint t2, bool unreliable) :
            base(transaction)
        {
            _t1 = t1;
            _t2 = t2;
            _timerLock = new object();
            _timerDisposed = false;

            if (unreliable == true)
            {
                // Timer E first fires T1 after this state starts (500 ms by default), then every
                // T2 (4000 ms) after that.
                _timerE = new System.Timers.Timer(_t1);
                _timerE.AutoReset = false;
                _timerE.Elapsed += TimerE_Elapsed;
            }

            // Timer F is built fresh here, so its 64 * T1 (32000 ms by default) counts from
            // entering PROCEEDING, not from the first send.
            _timerF = new System.Timers.Timer(64 * _t1);
            _timerF.AutoReset = false;
            _timerF.Elapsed += TimerF_Elapsed;
        }

        public override void Start()
        {
            // Unlike TRYING, Start sends nothing at once; the first resend waits for timer E.
            if (_timerE != null)
            {
                _timerE.Start();
            }
            _timerF.Start();
        }

        public override void ResponseReceived(Response resp)
        {
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                OnPassToTU(resp);
                return;
            }

            int code = resp.StatusLine.StatusCode;
            // Final responses from 200 to 699 go up and end this phase; other codes are dropped.
            if ((code > 199) && (code < 700))
            {
                OnPassToTU(resp);
                OnStateChange(TransactionStates.COMPLETED);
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
            lock (_timerLock)
            {
                if (_timerE != null)
                {
                    if (_timerE.Enabled)
                    {
                        _timerE.Stop();
                    }
                    _timerE.Elapsed -= TimerE_Elapsed;
                    _timerE.Dispose();
                }

                if (_timerF != null)
                {
                    if (_timerF.Enabled)
                    {
                        _timerF.Stop();
                    }
                    _timerF.Elapsed -= TimerF_Elapsed;
                    _timerF.Dispose();
                }

                _timerDisposed = true;
            }
        }

        private void TimerE_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // From the second firing on, the interval stays at T2 rather than growing.
                _timerE.Interval = _t2;
                _timerE.Start();
            }

            // The resend happens outside the lock.
            OnRetransmit();
        }

        private void TimerF_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // TIMEOUT reaches the TU before TERMINATED disposes this state; the reentrant lock
                // lets Dispose run on this same thread.
                OnInformTU(TransactionErrorInfo.TIMEOUT);
                OnStateChange(TransactionStates.TERMINATED);
            }
        }
    }
}
