/*
 * Server INVITE transaction state after a final non-2xx response has gone out. It resends that
 * response when timer G fires on unreliable transports and when the original request arrives
 * again, moves to confirmed on ACK, and gives up when timer H fires. Both timers are one-shot, and
 * timer G restarts itself with a doubled interval. One lock and a disposed flag make timer
 * callbacks that fire after Dispose return without acting.
 */
using System;
using System.Timers;

namespace Ozeki.VoIP
{
    internal class SInviteCompletedState : ServerTransactionState
    {
        private readonly System.Timers.Timer _timerG;
        private readonly System.Timers.Timer _timerH;
        private readonly object _timerLock;
        private bool _timerDisposed;
        /// <summary>
        /// Current retransmit interval in milliseconds; it doubles on every timer G tick, which is
        /// why it is not readonly.
        /// </summary>
        private uint _t1;
        private readonly uint _t2;
        private readonly Request _transRequest;

        public SInviteCompletedState(ITransaction transaction, Request request, uint t1, uint t2, bool unreliable)
            : base(transaction)
        {
            _t1 = t1;
            _t2 = t2;
            _transRequest = request;
            _timerLock = new object();
            _timerDisposed = false;
            if (unreliable)
            {
                // Timer G exists only for unreliable transports; over a reliable one only timer H
                // runs.
                _timerG = new System.Timers.Timer(t1);
                _timerG.AutoReset = false;
                _timerG.Elapsed += TimerG_Elapsed;
            }

            // Timer H uses the starting T1, e.g. T1 = 500 gives 32000 ms.
            _timerH = new System.Timers.Timer(64 * _t1);
            _timerH.AutoReset = false;
            _timerH.Elapsed += TimerH_Elapsed;
        }

        public override void Start()
        {
            _timerH.Start();
            if (_timerG != null)
                _timerG.Start(); //for unreliable
        }

        public override void RequestReceived(Request request)
        {
            if (_transRequest.Equals(request))
            {
                OnRetransmit();
                return;
            }

            if (SIPMessageUtils.IsRequest(request, MethodType.Ack))
            {
                OnStateChange(TransactionStates.CONFIRMED);
                return;
            }
        }

        public override void ResponseReceived(Response resp)
        {
            ;
        }

        /// <summary>
        /// The error is reported to the transaction user but the state stays; timer H still ends
        /// the transaction.
        /// </summary>
        internal override void OnTransportError(SIPMessage msg)
        {
             OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
        }

        public override void Dispose()
        {
            lock (_timerLock)
            {
                if (_timerG != null)
                {
                    if (_timerG.Enabled)
                    {
                        _timerG.Stop();
                    }

                    _timerG.Elapsed -= TimerG_Elapsed;
                    _timerG.Dispose();
                }

                if (_timerH != null)
                {
                    if (_timerH.Enabled)
                    {
                        _timerH.Stop();
                    }

                    _timerH.Elapsed -= TimerH_Elapsed;
                    _timerH.Dispose();
                }

                _timerDisposed = true;
            }
        }

        private void TimerG_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                // Backoff: with T1 = 500 and T2 = 4000 the following intervals are 1000, 2000,
                // 4000, then 4000 from there on because of the cap. If doubling wraps the unsigned
                // value to zero, the timer is not restarted and nothing is resent.
                _t1 *= 2;

                if (_t1 == 0)
                {
                    return;
                }

                _timerG.Interval = Math.Min(_t1, _t2);
                _timerG.Start();
            }

            OnRetransmit();
        }

        private void TimerH_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                if (_timerDisposed)
                {
                    return;
                }

                OnInformTU(TransactionErrorInfo.TIMEOUT, _transRequest);
                OnStateChange(TransactionStates.TERMINATED);
            }
        }
    }
}
