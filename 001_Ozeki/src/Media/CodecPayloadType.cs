namespace Ozeki.Media
{
  /// <summary>
  /// RTP payload types of the codecs (RFC 3551). Codecs without a static number get one from
  /// the dynamic range 96-127; Dynamic (-1) means the number is left to the negotiation.
  /// AudioType uses the same numbers for the audio codecs.
  /// </summary>
  public enum CodecPayloadType
  {
    Dynamic = -1,
    PCMU = 0,
    G726_32 = 2,
    GSM = 3,
    G723 = 4,
    PCMA = 8,
    G722 = 9,
    L16_44_2 = 10,
    L16_44_1 = 11,
    G728 = 15,
    G729 = 18,
    H263 = 34,
    G726_16 = 96,
    G726_24 = 97,
    G726_40 = 98,
    iLBC = 99,
    L16 = 100,
    telephone_event = 101,
    Speex_Narrowband = 102,
    Speex_Wideband = 103,
    OPUS = 104,
    H263_plus = 115,
    H264 = 116,
    MPEG4 = 117,
  }
}
