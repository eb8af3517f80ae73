namespace Ozeki.Media
{
  /// <summary>
  /// How audio that reaches a receiver in another format is converted: not at all, through
  /// PCMU, by a decibel based resampler or by the general algorithm.
  /// </summary>
  public enum AudioConverterType
  {
    No,
    PCMU,
    DecibelBased,
    Algorithm,
  }
}
