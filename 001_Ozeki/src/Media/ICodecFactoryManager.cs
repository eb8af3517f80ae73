/*
 * Manages codec factories looked up by payload number and media type. It lists all codecs and the
 * enabled ones, turns codecs on and off by payload, and resolves a CodecDescription to its
 * factory.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface ICodecFactoryManager
  {
    IEnumerable<CodecDescription> EnabledCodecs { get; }

    IEnumerable<MediaType> SupportedMediaTypes { get; }

    IEnumerable<CodecInfo> GetCodecs();

    IEnumerable<CodecDescription> GetEnabledCodecs(MediaType mediaType);

    string GetFmtpValue(MediaType mediaType, CodecDescription description);

    /// <summary>
    /// Enabling and disabling take an int payload number rather than a CodecDescription.
    /// </summary>
    void EnableCodec(int payload);

    void DisableCodec(int payload);

    ICodecFactory GetEnabledCodecFactory(CodecDescription codecDescription);

    ICodecFactory GetCodecFactory(CodecDescription codecDescription);

    CodecDescription GetCodecDescription(int payload, MediaType mediaType);
  }
}
