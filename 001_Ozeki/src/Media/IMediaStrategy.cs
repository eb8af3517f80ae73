/*
 * Adds to packet-type mapping a codec lookup by channel and payload type for the remote and the
 * local side, audio formats by payload type, and registration of a strategy for each channel.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IMediaStrategy : IMediaPacketTypeFactory
  {
    ICodec GetRemoteCodec(int channelId, int payloadType);

    ICodec GetLocalCodec(int channelId, int payloadType);

    IEnumerable<CodecDescription> GetCodecDescriptions();

    AudioFormat GetAudioFormat(int payloadType);

    void AddOrUpdateChannel(int channelId, ChannelMediaStrategy mediaStrategy);
  }
}
