/*
 * Models the Content-Type header around a VoIPMediaType, and renders, clones and compares it by
 * that media type.
 */
namespace Ozeki.VoIP
{
    public sealed class ContentType : Header, ISIPCloneable<ContentType>
    {
        public VoIPMediaType MediaType { get; private set; }

        public ContentType(VoIPMediaType mediaType)
        {
            MediaType = mediaType;
        }

        public override HeaderType HeaderType => HeaderType.ContentType;

        public override string SIPStringPart() => "Content-Type: " + MediaType.SIPStringPart();

        /// <summary>
        /// Gives the media type text alone, without the "Content-Type: " prefix that SIPStringPart
        /// adds.
        /// </summary>
        public string ContentTypeString() => MediaType.SIPStringPart();

        public ContentType SIPClone() => new ContentType(MediaType.SIPClone());

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as ContentType;
            if (that == null) return false;
            // Equality rests only on the media type.
            if (!MediaType.Equals(that.MediaType)) return false;

            return true;
        }
    }
}
