/*
 * Playback states Playing, Paused and Stopped; Playing is 0 and so the default.
 */
namespace Ozeki.Media
{
  public enum PlaybackState
  {
    Playing,
    Paused,
    Stopped,
  }
}
