/*
 * Final state of every transaction: each handler is empty, so messages, transport errors and
 * disposal after termination all do nothing.
 */
namespace Ozeki.VoIP
{
    internal class TerminatedState : AbstractTransactionState
    {
        public TerminatedState(ITransaction transaction) :
            base(transaction)
        {
        }

        public override void Start()
        {
        }

        public override void RequestReceived(Request request)
        {
        }

        public override void ResponseReceived(Response resp)
        {
        }

        internal override void OnTransportError(SIPMessage msg)
        {
        }

        public override void Dispose()
        {
        }
    }

}
