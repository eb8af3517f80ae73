namespace Ozeki.Media
{
  /// <summary>
  /// Kind of media a channel, codec or data carries. AUDIO, VIDEO and Voice are other names of
  /// Audio and Video. NewNegotiation marks a party that accepts any offer and negotiates anew.
  /// </summary>
  public enum MediaType
  {
    Unknown,
    Audio,
    Video,
    Application,
    Message,
    Text,
    NewNegotiation,

    AUDIO = Audio,
    VIDEO = Video,
    Voice = Audio,
  }
}
