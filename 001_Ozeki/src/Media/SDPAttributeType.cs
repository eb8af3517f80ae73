/*
 * SDP attribute kinds. Extension is 0 and the default, and the other session and media attributes
 * follow it. The crypto and ICE-related attributes come last.
 */
namespace Ozeki.Media
{
  public enum SDPAttributeType
  {
    Extension,
    Category,
    Keywords,
    Tool,
    PacketizationTime,
    MaxPacketizationTime,
    RtpMap,
    ReceiveOnly,
    SendRecv,
    SendOnly,
    Inactive,
    Orientation,
    ConferenceType,
    Charset,
    SdpLang,
    Lang,
    FrameRate,
    Quality,
    Fmtp,
    Crypto,
    Candidate,
    RemoteCandidates,
    IceLite,
    IceMismatch,
    IcePwd,
    IceUfrag,
    IceOptions,
  }
}
