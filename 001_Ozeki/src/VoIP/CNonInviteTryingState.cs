/*
 * Holds the TRYING state of a non-INVITE client transaction. Start sends the request, timer E
 * resends it on unreliable transports with an interval that doubles up to T2, and timer F ends the
 * transaction with a timeout. A provisional response moves it to PROCEEDING and a 200–699 response
 * moves it to COMPLETED; each transition disposes this state and its timers. The callbacks and
 * Dispose share _timerLock and _timerDisposed.
 */
using System;
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CNonInviteTryingState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerE;
        private readonly System.Timers.Timer _timerF;
        /// <summary>
        /// Doubles on each timer E firing and is kept apart from the cap _t2.
        /// </summary>
        private uint _t1;
        private readonly uint _t2;
        private readonly object _timerLock;
        private bool _timerDisposed;

        public CNonInviteTryingState(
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
                _timerE = new System.Timers.Timer(_t1);
                _timerE.AutoReset = false;
                _timerE.Elapsed += TimerE_Elapsed;
            }

            _timerF = new System.Timers.Timer(64 * _t1);
            _timerF.AutoReset = false;
            _timerF.Elapsed += TimerF_Elapsed;
        }

        public override void Start()
        {
            if (_timerE != null)
            {
                _timerE.Start();
            }
            _timerF.Start(); // timer F == 64 * T1
            // Initial transmission of the request.
            OnRetransmit();
        }

        public override void ResponseReceived(Response resp)
        {
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                OnPassToTU(resp);
                // The new PROCEEDING state builds its own timers, with timer E back at T1.
                OnStateChange(TransactionStates.PROCEEDING);
                return;
            }

            int code = resp.StatusLine.StatusCode;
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

                // Example with T1 = 500 and T2 = 4000: the intervals go 1000, 2000, 4000, then
                // stay at 4000 while _t1 keeps doubling past the cap, so resends fall at 500,
                // 1500, 3500, 7500, 11500 ms and so on until timer F fires at 32000.
                _t1 = _t1 * 2;
                if (_t1 == 0)
                {
                    // If _t1 wraps to zero, the timer is left stopped and resending ends.
                    return;
                }

                _timerE.Interval = Math.Min(_t1, _t2);
                _timerE.Start();
                // Here the resend is sent while the lock is still held.
                OnRetransmit();
            }
        }

        private void TimerF_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // TIMEOUT goes to the TU before TERMINATED disposes this state.
                OnInformTU(TransactionErrorInfo.TIMEOUT);
                OnStateChange(TransactionStates.TERMINATED);
            }
        }
    }

}
