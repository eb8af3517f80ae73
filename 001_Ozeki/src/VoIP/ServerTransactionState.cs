/*
 * Provides the base for server transaction states and the ACCEPTED state of an INVITE server
 * transaction. The base adds request matching by the first Via header. SInviteAcceptedState
 * resends each 2xx the transaction user passes down, hands ACKs up, and ends the transaction when
 * timer L expires.
 */
using System.Timers;

namespace Ozeki.VoIP
{
    internal abstract class ServerTransactionState : AbstractTransactionState
    {
        protected ServerTransactionState(ITransaction transaction) : base(transaction)
        {
        }
        public abstract override void Start();

        public abstract override void ResponseReceived(Response resp);

        public abstract override void RequestReceived(Request request);

        public abstract override void Dispose();

        /// <summary>
        /// True if request matches received request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="receivedRequest"></param>
        /// <returns > </returns>
        internal bool DoesMatchRequest(Request request, Request receivedRequest)
        {
            // Both requests need a first Via; a missing one on either side means no match.
            Via viaHeaderReceived = receivedRequest.GetFirstVia();
            Via viaHeaderAccordingToTransaction = request.GetFirstVia();

            if ((viaHeaderReceived == null) || (viaHeaderAccordingToTransaction == null))
            {
                return false;
            }

            if (!viaHeaderReceived.Branch.Equals(viaHeaderAccordingToTransaction.Branch))
            {
                return false;
            }

            // Branch and sent-by must both match before the methods are compared.
            if (!viaHeaderReceived.SentBy.Equals(viaHeaderAccordingToTransaction.SentBy))
            {
                return false;
            }

            // This is true for ACKs to non-2XX response messages
            if (receivedRequest.RequestLine.Method.Type == MethodType.Ack
                    && request.RequestLine.Method.Type == MethodType.Invite)
            {
                return true;
            }

            if (!receivedRequest.RequestLine.Method.Equals(request.RequestLine.Method))
            {
                return false;
            }
            return true;
        }
    }

    internal class SInviteAcceptedState : ServerTransactionState
    {

        private readonly System.Timers.Timer _timerL;

        public SInviteAcceptedState(ITransaction transaction, uint t1) :
            base(transaction)
        {
            // Timer L: 64 * T1, 32000 ms with the default T1, counted from Start.
            _timerL = new System.Timers.Timer(64 * t1);
            _timerL.AutoReset = false;
            _timerL.Elapsed += TimerL_Elapsed;
        }

        public override void Start()
        {
            _timerL.Start();
        }

        public override void ResponseReceived(Response resp)
        {
            if (SIPMessageUtils.IsMessage2xx(resp))
            {
                // OnRetransmit sends the transaction's RetransmitMessage, which
                // ServerTransaction.HandleReceivedResponse sets to this response before calling
                // here, so this 2xx is what goes out.
                OnRetransmit();
                return;
            }
        }

        public override void RequestReceived(Request request)
        {
            if (SIPMessageUtils.IsRequest(request, MethodType.Ack))
            {
                // Only ACKs go up; any other request is dropped in this state.
                OnPassToTU(request);
                return;
            }
        }

        internal override void OnTransportError(SIPMessage msg)
        {
            // A transport error is reported but does not end the transaction; timer L still
            // decides that.
            OnInformTU(TransactionErrorInfo.TRANSPORT_ERROR, msg);
        }

        public override void Dispose()
        {
            if (_timerL != null)
            {
                if (_timerL.Enabled)
                {
                    _timerL.Stop();
                }
                _timerL.Elapsed -= TimerL_Elapsed;
                _timerL.Dispose();
            }
        }

        private void TimerL_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Expiry moves to TERMINATED, which disposes this state and its timer.
            OnStateChange(TransactionStates.TERMINATED);
        }

    }

}
