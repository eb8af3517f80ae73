/*
 * Holds the PROCEEDING state of an INVITE client transaction after a provisional response. No
 * timer runs here, so it waits until a success or final error response moves it on, and transport
 * errors fall to the base class's empty handler.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal class CInviteProceedingState : ClientTransactionState
    {

        public CInviteProceedingState(ITransaction transaction) :
            base(transaction)
        {
        }

        public override void Start()
        {
        }

        public override void ResponseReceived(Response resp)
        {
            /* RFC 3261 17.1.1.2 (PROCEEDING)
	         * Step 1
	         */
            if (SIPMessageUtils.IsMessage1xx(resp))
            {
                // Further provisional responses go up without a state change.
                OnPassToTU(resp);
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
                OnSendAck(resp);
                OnPassToTU(resp);
                OnStateChange(TransactionStates.COMPLETED);
                return;
            }
        }

        public override void Dispose()
        {
        }

    }
}
