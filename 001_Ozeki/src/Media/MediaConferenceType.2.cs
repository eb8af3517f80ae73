/*
 * Conference type values Broadcast through H332, numbered 0 to 4.
 */
namespace Ozeki.Media
{
  public enum MediaConferenceType
  {
    Broadcast,
    Meeting,
    Moderated,
    Test,
    H332,
  }
}
