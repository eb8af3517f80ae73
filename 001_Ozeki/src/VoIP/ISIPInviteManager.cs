/*
 * Internal contract for INVITE handling. LastUACCSeq and LastUASCSeq are settable so callers can
 * update them. The other properties expose a logger, origin, session name, ACK container and 2xx
 * retransmitter, and four handlers take responses, requests, initial INVITEs and ACKs.
 */
using Ozeki.Media;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal interface ISIPInviteManager
    {
        int LastUACCSeq { get; set; }
        int LastUASCSeq { get; set; }
        ILog Logger { get; }
        LocalOrigin Origin { get; }
        string SessionName { get; }
        ACKContainer AckContainer { get; }
        Response2xxRetransmitter ResponseRetransmitter { get; }
        void OnInviteResponseReceived(InviteResponseArgs args);
        void OnRequestReceived(InviteArgs args);
        void OnInitialInviteReceived(InviteArgs args);
        void OnAckReceived2(AckArgs ackArgs);
    }
}
