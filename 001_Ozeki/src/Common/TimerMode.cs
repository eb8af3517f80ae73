/*
 * Timer modes OneShot (0) and Periodic (1); OneShot is the default.
 */
namespace Ozeki.Common
{
  internal enum TimerMode
  {
    OneShot,
    Periodic,
  }
}
