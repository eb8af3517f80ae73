/*
 * SRTP policy levels None, Prefer and Force, valued 0 to 2.
 */
namespace Ozeki.Common
{
  public enum SRTPMode
  {
    None,
    Prefer,
    Force,
  }
}
