/*
 * Maps a channel ID and payload type to a MediaPacketType value.
 */
namespace Ozeki.Media
{
  public interface IMediaPacketTypeFactory
  {
    MediaPacketType CreateMediaPacketType(int channelID, int payloadType);
  }
}
