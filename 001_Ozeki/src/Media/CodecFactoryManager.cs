namespace Ozeki.Media
{
    /// <summary>
    /// The codec manager of the library: registers the codecs it carries, G.711 u-law (PCMU,
    /// payload 0) and A-law (PCMA, payload 8), and the telephone-event payload (101) for DTMF,
    /// and enables them.
    /// </summary>
    public class CodecFactoryManager : SelectableCodecManagerWrapper
    {
        public CodecFactoryManager()
        {
            AddCodecFactory((int)CodecPayloadType.PCMU, new CodecG711uLaw());
            AddCodecFactory((int)CodecPayloadType.PCMA, new CodecG711ALaw());
            AddCodecFactory((int)CodecPayloadType.telephone_event, new CodecTelephoneEvent());
            EnableCodec((int)CodecPayloadType.PCMU);
            EnableCodec((int)CodecPayloadType.PCMA);
            EnableCodec((int)CodecPayloadType.telephone_event);
        }
    }
}
