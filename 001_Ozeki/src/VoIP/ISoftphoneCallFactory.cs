/*
 * Builds a phone line's local call objects: outgoing ones from dial parameters and a remote
 * address and port, incoming ones from a SIPCall.
 */
using Ozeki.Media;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISoftphoneCallFactory
    {
        AbstractLocalCall CreateOutgoingPhoneCall(AbstractPhoneLine line, DialParameters dialParams, string remoteAddress, int remotePort);
        AbstractLocalCall CreateIncomingCall(AbstractPhoneLine line, SIPCall caller);
    }
}
