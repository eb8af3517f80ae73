/*
 * Builds codecs, either plain or from an fmtp string, and describes them by payload type, encoding
 * name, media type and fmtp value.
 */
namespace Ozeki.Media
{
  public interface ICodecFactory
  {
    ICodec CreateCodec();

    ICodec CreateCodec(string fmtpString);

    CodecPayloadType PayloadType { get; }

    string EncodingName { get; }

    CodecDescription CreateDescription();

    MediaType GetMediaType();

    string GetFmtpValue();
  }
}
