/*
 * Holds three settable values together (invite arguments, SIP call info and NAT configuration)
 * with no logic of its own.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Network;

    internal class LocalIncomingCallParams
    {
        public LocalIncomingCallParams()
        {
        }

        public InviteArgs InviteArgs { get; set; }

        public SIPCallBasicInfo SIPCallInfo { get; set; }

        public INatConfiguration NatConfig { get; set; }
    }
}
