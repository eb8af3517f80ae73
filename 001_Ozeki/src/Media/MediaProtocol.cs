/*
 * Media transport protocols; Other is an alias that shares Extension's value, 4.
 */
namespace Ozeki.Media
{
  public enum MediaProtocol
  {
    UDP,
    TCP_RTP,
    RTP_AVP,
    RTP_SAVP,
    Extension,
    Other = Extension,
  }
}
