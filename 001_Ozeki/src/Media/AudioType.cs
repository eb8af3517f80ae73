namespace Ozeki.Media
{
  /// <summary>
  /// Encoding of audio data. The codec members carry the numbers of CodecPayloadType, so the two
  /// convert by value; DTMF is the telephone-event payload. L16_LE_mono is 16-bit signed
  /// little-endian PCM, which Raw and PCM_Signed also name; L16_LE_multi is the same with several
  /// channels.
  /// </summary>
  public enum AudioType
  {
    Invalid = -1,
    PCMU = 0,
    G726_32 = 2,
    GSM = 3,
    G723 = 4,
    PCMA = 8,
    G722 = 9,
    G728 = 15,
    G729 = 18,
    G726_16 = 96,
    G726_24 = 97,
    G726_40 = 98,
    iLBC = 99,
    L16 = 100,
    DTMF = 101,
    Speex_Narrowband = 102,
    Speex_Wideband = 103,
    OPUS = 104,
    MPEG4 = 117,
    L16_LE_mono = 1000,
    L16_LE_multi = 1001,

    Raw = L16_LE_mono,
    PCM_Signed = L16_LE_mono,
  }
}
