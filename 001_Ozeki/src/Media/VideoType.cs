namespace Ozeki.Media
{
  /// <summary>
  /// Encoding of video data. None accepts any type, RGB32 is uncompressed 32-bit frames, and
  /// RTP_Packets is data still in RTP packets. H263_PLUS names H263_Plus.
  /// </summary>
  public enum VideoType
  {
    Invalid = -1,
    None = 0,
    H263,
    H263_Plus,
    H263_2000,
    H264,
    MPEG4,
    GVA,
    RGB32,
    RTP_Packets,

    H263_PLUS = H263_Plus,
  }
}
