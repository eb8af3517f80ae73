/*
 * Creates RTP packet providers either by media packet type or by channel ID and payload type.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    internal interface IPacketProviderFactory
    {
        IRTPPacketProvider CreateRTPPacketProvider(MediaPacketType mediaPacketType);

        IRTPPacketProvider CreateRTPPacketProvider(int channelID, int payloadType);
    }
}
