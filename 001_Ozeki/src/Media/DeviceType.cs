/*
 * Device role: Playback (0) or Recording (1).
 */
namespace Ozeki.Media
{
  public enum DeviceType
  {
    Playback,
    Recording,
  }
}
