/*
 * Server INVITE transaction state after the ACK. Over an unreliable transport it waits for timer I
 * (T4 ms, one-shot) to soak up retransmitted ACKs and then terminates; over a reliable one Start
 * terminates at once. Requests and responses are ignored here.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class SInviteConfirmedState : ServerTransactionState
    {
        private readonly System.Timers.Timer _timerI;

        public SInviteConfirmedState(ITransaction transaction, uint t4, bool unreliable) : base(transaction)
        {
            if (unreliable)
            {
                _timerI = new System.Timers.Timer(t4);
                _timerI.AutoReset = false;
                _timerI.Elapsed += TimerI_Elapsed;
            }
        }

        public override void Start()
        {
            if (_timerI != null)
            {
                _timerI.Start();
                return;
            }

            // No timer was built for a reliable transport, so there is nothing to wait for.
            OnStateChange(TransactionStates.TERMINATED);
        }

        public override void RequestReceived(Request request)
        {
            // We just ignore the ACK
        }

        public override void ResponseReceived(Response resp)
        {
            // We don't care about responses
        }

        public override void Dispose()
        {
            if (_timerI != null)
            {
                if (_timerI.Enabled)
                {
                    _timerI.Stop();
                }

                _timerI.Elapsed -= TimerI_Elapsed;
                _timerI.Dispose();
            }
        }

        /// <summary>
        /// Fires only once because AutoReset is off.
        /// </summary>
        private void TimerI_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnStateChange(TransactionStates.TERMINATED);
        }
    }
}
