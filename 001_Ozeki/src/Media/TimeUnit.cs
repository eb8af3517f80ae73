/*
 * Time units from Day down to Second, then None at 4.
 */
namespace Ozeki.Media
{
  public enum TimeUnit
  {
    Day,
    Hour,
    Minute,
    Second,
    None,
  }
}
