/*
 * SRTP authentication choices: none, HMAC-SHA1, or an Unsupported marker.
 */
namespace Ozeki.Common
{
  public enum SRTPAuthentication
  {
    Null_Authentication,
    HMAC_SHA1_Authentication,
    Unsupported,
  }
}
