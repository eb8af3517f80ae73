/*
 * Creates a media channel for a local address, media type, protocol and local RTP port.
 */
namespace Ozeki.Media
{
  public interface IMediaChannelFactory
  {
    IMediaChannel CreateChannel(
      string localAddress,
      MediaType mediaType,
      MediaProtocol mediaProtocol,
      int localRtpPort);
  }
}
