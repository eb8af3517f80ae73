/*
 * Hooks, each prefixed State_, through which a transaction's states act: retransmit, pass a
 * message up, send one to transport, change state, report an error, or ACK a response.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ITransaction
    {
        void State_Retransmit();
        void State_PassToTU(SIPMessage msg);
        void State_SendToTransport(SIPMessage msg);
        void State_StateChange(TransactionStates nextState);
        void State_InformTU(TransactionErrorInfo info, SIPMessage msg);
        void State_SendAck(Response response);
    }
}
