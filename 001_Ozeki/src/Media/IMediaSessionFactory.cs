/*
 * Creates a media session for a given SRTP mode.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
  public interface IMediaSessionFactory
  {
    IMediaSession CreateMediaSession(SRTPMode srtpMode);
  }
}
