/*
 * Five bandwidth type tags, valued 0 to 4 in declaration order.
 */
namespace Ozeki.Media
{
  public enum BandwidthType
  {
    CT,
    AS,
    TIAS,
    RR,
    RS,
  }
}
