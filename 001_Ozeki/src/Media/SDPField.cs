/*
 * Abstract base for SDP fields; each subclass renders its own line text through PrintSDPData.
 */
namespace Ozeki.Media
{
    public abstract class SDPField : ISDPPacketDataPrinter
    {
        public abstract string PrintSDPData();
    }
}
