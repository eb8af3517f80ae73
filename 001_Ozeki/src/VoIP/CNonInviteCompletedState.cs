/*
 * Holds the COMPLETED state of a non-INVITE client transaction, where late retransmitted responses
 * are silently absorbed until timer K ends the transaction.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CNonInviteCompletedState : ClientTransactionState
    {
        private readonly System.Timers.Timer _timerK;

        public CNonInviteCompletedState(ITransaction transaction, uint t4, bool unreliable) :
            base(transaction)
        {
            if (unreliable == true)
            {
                // Timer K equals T4, 5000 ms by default, and runs only on unreliable transports.
                _timerK = new System.Timers.Timer(t4);
                _timerK.AutoReset = false;
                _timerK.Elapsed += TimerK_Elapsed;
            }
        }

        public override void Start()
        {
            if (_timerK != null)
            {
                _timerK.Start();
            }
            else
            {
                // With no timer on reliable transports, the transaction goes straight to
                // TERMINATED during this Start call.
                OnStateChange(TransactionStates.TERMINATED);
            }
        }

        public override void ResponseReceived(Response resp)
        {
            // Responses are discarded in this state - in our implementation, no special hooks 
        }

        public override void Dispose()
        {
            if (_timerK != null)
            {
                if (_timerK.Enabled)
                {
                    _timerK.Stop();
                }
                _timerK.Elapsed -= TimerK_Elapsed;
                _timerK.Dispose();
            }
        }

        private void TimerK_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnStateChange(TransactionStates.TERMINATED);
        }

    }
}
