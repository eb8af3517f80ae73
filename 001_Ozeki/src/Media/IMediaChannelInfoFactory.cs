/*
 * Produces MediaChannelInfo either as a new local channel or as an answer to a channel offered by
 * the remote side. Both paths take a NAT configuration, and the answer also takes a direction and
 * an SRTP mode.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
  public interface IMediaChannelInfoFactory
  {
    MediaChannelInfo CreateMediaChannel(
      string localAddress,
      MediaType mediaType,
      MediaProtocol protocol,
      INatConfiguration natConfig,
      int localRtpPort = 0);

    MediaChannelInfo CreateNewChannelAnswer(
      string localAddress,
      MediaChannelDescription offerChannel,
      INatConfiguration natConfig,
      CommunicationMode cm,
      SRTPMode srtpMode);
  }
}
