/*
 * A detection outcome with two values, Human (0) or Machine (1), and no undecided value.
 */
namespace Ozeki.Media
{
  public enum AnswerMachineDetectionResult
  {
    Human,
    Machine,
  }
}
