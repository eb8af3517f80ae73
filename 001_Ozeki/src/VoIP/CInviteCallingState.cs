/*
 * Drives the CALLING state of an INVITE client transaction. Start sends the stored request at
 * once, timer A resends it with a doubling interval on unreliable transports, and timer B ends the
 * transaction with a timeout. The first provisional, success or final error response moves the
 * transaction on through OnStateChange, which disposes this state and so stops both timers. The
 * timer callbacks and Dispose share _timerLock and the _timerDisposed flag.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CInviteCallingState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerA;
        private readonly System.Timers.Timer _timerB;
        /// <summary>
        /// Not readonly because timer A doubles it on each firing; it starts as the transaction's
        /// T1.
        /// </summary>
        private uint _t1;
        private readonly object _timerLock;
        /// <summary>
        /// Set by Dispose under _timerLock; callbacks already queued on pool threads check it and
        /// then do nothing.
        /// </summary>
        private bool _timerDisposed;

        public CInviteCallingState(ITransaction transaction, uint t1, bool unreliable) :
            base(transaction)
        {
            _t1 = t1;
            _timerLock = new object();
            _timerDisposed = false;

            // Timer A exists only on unreliable transports; on reliable ones it stays null and
            // only timer B runs.
            if (unreliable == true)
            {
                _timerA = new System.Timers.Timer(_t1);
                _timerA.AutoReset = false;
                _timerA.Elapsed += TimerA_Elapsed;
            }

            // Timer B: with the default T1 of 500 ms this is 32000 ms, counted from Start.
            _timerB = new System.Timers.Timer(64 * _t1);
            _timerB.AutoReset = false;
            _timerB.Elapsed += TimerB_Elapsed;
        }

        private void TimerB_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // The TU hears of the timeout before the change to TERMINATED disposes this state;
                // Dispose can take _timerLock again on this thread because Monitor locks are
                // reentrant.
                OnInformTU(TransactionErrorInfo.TIMEOUT);
                OnStateChange(TransactionStates.TERMINATED);
            }
        }

        private void TimerA_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // Example with T1 = 500: the intervals become 1000, 2000, 4000, 8000 and 16000 ms,
                // so resends go out at 500, 1500, 3500, 7500, 15500 and 31500 ms before timer B
                // fires at 32000.
                _t1 *= 2;

                // Make sure no overflow
                if (_t1 == 0)
                {
                    // If doubling wraps the uint to zero, timer A is not restarted and no further
                    // resend happens.
                    return;
                }
                _timerA.Interval = _t1;
                _timerA.Start();
            }

            // The resend runs after the lock is released and sends the transaction's
            // RetransmitMessage.
            OnRetransmit();
        }

        public override void Start()
        {
            if (_timerA != null)
            {
                _timerA.Start();
            }
            _timerB.Start();
            // This is the first transmission of the request, not a repeat.
            OnRetransmit();
        }

        public override void ResponseReceived(Response resp)
        {
            // Each branch passes the response up before changing state.
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                OnPassToTU(resp);
                OnStateChange(TransactionStates.PROCEEDING);
                return;
            }

            if (SIPMessageUtils.IsMessage2xx(resp))
            {
                OnPassToTU(resp);
                OnStateChange(TransactionStates.ACCEPTED);
                return;
            }

            int code = resp.StatusLine.StatusCode;
            if ((code > 299) && (code < 700))
            {
                // For 300–699 the ACK goes out first, then the response goes up; any other code
                // falls through and is dropped.
                OnSendAck(resp);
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
                if (_timerA != null)
                {
                    if (_timerA.Enabled)
                    {
                        _timerA.Stop();
                    }
                    _timerA.Elapsed -= TimerA_Elapsed;
                    _timerA.Dispose();
                }

                if (_timerB != null)
                {
                    if (_timerB.Enabled)
                    {
                        _timerB.Stop();
                    }
                    _timerB.Elapsed -= TimerB_Elapsed;
                    _timerB.Dispose();
                }

                // Set last, inside the lock, so a callback waiting on the lock sees it and
                // returns.
                _timerDisposed = true;
            }
        }
    }
}
