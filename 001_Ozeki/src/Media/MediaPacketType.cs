/*
 * Packet kinds; Unknown is 4, not 0, so a default value reads as RTP.
 */
namespace Ozeki.Media
{
  public enum MediaPacketType
  {
    RTP,
    RTP_EVENT,
    H264,
    MPEG4,
    Unknown,
    H263Plus,
    H263,
    RTP_Dummy,
  }
}
