/*
 * How the resolution of sent video is chosen: by profile, by source, or fixed.
 */
namespace Ozeki.Media
{
  public enum SentVideoResolutionMode
  {
    ProfileBased,
    SourceBased,
    Fixed,
  }
}
