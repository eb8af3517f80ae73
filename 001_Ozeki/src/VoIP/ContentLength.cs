/*
 * Models the Content-Length header holding a single integer, e.g. Value 120 renders as
 * "Content-Length: 120".
 */
namespace Ozeki.VoIP
{
    public sealed class ContentLength : Header, ISIPCloneable<ContentLength>
    {
        public int Value { get; private set; }

        public ContentLength(int value)
        {
            Value = value;
        }

        public override HeaderType HeaderType => HeaderType.ContentLength;

        public override string SIPStringPart() => "Content-Length: " + Value;

        /// <summary>
        /// The value is a plain int, so it is simply copied into the clone.
        /// </summary>
        public ContentLength SIPClone() => new ContentLength(Value);

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as ContentLength;
            if (that == null) return false;
            if (!Value.Equals(that.Value)) return false;

            return true;
        }
    }
}
