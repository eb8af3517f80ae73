/*
 * Noise reduction levels rising from NoReduction (0) to High (3).
 */
namespace Ozeki.Media
{
  public enum NoiseReductionLevel
  {
    NoReduction,
    Low,
    Medium,
    High,
  }
}
