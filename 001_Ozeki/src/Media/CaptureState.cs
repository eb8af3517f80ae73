/*
 * Capture states Recording, Paused and Stopped; Recording is 0 and the default.
 */
namespace Ozeki.Media
{
  public enum CaptureState
  {
    Recording,
    Paused,
    Stopped,
  }
}
