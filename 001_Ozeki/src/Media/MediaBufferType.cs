namespace Ozeki.Media
{
  /// <summary>
  /// Kinds of MediaBuffer: BytePool gathers bytes into fixed-size frames, Circular keeps the
  /// latest bytes in a ring, Jitter reorders and paces frames.
  /// </summary>
  public enum MediaBufferType
  {
    BytePool,
    Circular,
    Jitter,
  }
}
