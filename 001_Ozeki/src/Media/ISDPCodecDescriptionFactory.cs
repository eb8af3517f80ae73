/*
 * Looks up a codec description by payload type and media type.
 */
namespace Ozeki.Media
{
  public interface ISDPCodecDescriptionFactory
  {
    CodecDescription GetCodecDescription(int payloadType, MediaType mediaType);
  }
}
