/*
 * SDP media kinds, from Audio (0) to Extension (5).
 */
namespace Ozeki.Media
{
  public enum SDPMediaType
  {
    Audio,
    Video,
    Text,
    Application,
    Message,
    Extension,
  }
}
