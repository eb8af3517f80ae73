/*
 * Holds a timer's minimum and maximum period as two readonly ints.
 */
namespace Ozeki.Common
{
  internal struct TimerCaps
  {
    public readonly int periodMin;
    public readonly int periodMax;
  }
}
