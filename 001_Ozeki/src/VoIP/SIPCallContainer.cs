/*
 * Call container for SIP calls; adds no members of its own.
 */
namespace Ozeki.VoIP
{
    public class SIPCallContainer : CallContainer<IBaseSIPCall>
    {
        public SIPCallContainer() { }

    }
}
