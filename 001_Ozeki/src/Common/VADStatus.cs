/*
 * Voice activity outcome; NoDecision is 0, so an unset VADStatus reads as undecided.
 */
namespace Ozeki.Common
{
  public enum VADStatus
  {
    NoDecision,
    Detected,
    NotDetected,
  }
}
