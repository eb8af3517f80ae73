using System.Timers;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Client transaction state accepts invite if 2XX response received.
    /// </summary>
    internal class CInviteAcceptedState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerM;

        /// <summary>
        /// Client invite accepted instance.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="t1"></param>
        public CInviteAcceptedState(ITransaction transaction, uint t1) : base(transaction)
        {
            // Timer M = 64*T1, so with T1 = 500 the state lasts 32 s before terminating. It does
            // not restart when further 2xx responses arrive.
            _timerM = new System.Timers.Timer(64 * t1);
            _timerM.AutoReset = false;
            _timerM.Elapsed += TimerM_Elapsed;
        }

        /// <summary>
        /// Start the timer - invoked from instance.
        /// </summary>
        public override void Start()
        {
            // Timer M == T 64*T1
            _timerM.Start();
        }

        public override void ResponseReceived(Response resp)
        {
            // Only 2xx responses are passed up here; every other code is dropped.
            if (SIPMessageUtils.IsMessage2xx(resp))
            {
                OnPassToTU(resp);
                return;
            }
        }

        /// <summary>
        /// Dispose all the underlying timers and set state.
        /// </summary>
        public override void Dispose()
        {
            // Elapsed is unhooked before disposal so a queued tick cannot terminate a transaction
            // that has already moved on.
            if (_timerM != null)
            {
                if (_timerM.Enabled)
                {
                    _timerM.Stop();
                }

                _timerM.Elapsed -= TimerM_Elapsed;
                _timerM.Dispose();
            }
        }

        /// <summary>
        /// Elapsed timer M sends state change to terminated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerM_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnStateChange(TransactionStates.TERMINATED);
        }
    }
}
