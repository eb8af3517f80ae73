/*
 * Models the Content-Encoding header as a list of coding names, rendered after "Content-Encoding:
 * " with ", " between them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal sealed class ContentEncoding : Header, ISIPCloneable<ContentEncoding>
    {
        public IEnumerable<string> ContentCoding { get; private set; }

        public ContentEncoding(IEnumerable<string> contentCoding)
        {
            ContentCoding = contentCoding;
        }

        public override HeaderType HeaderType => HeaderType.ContentEncoding;

        public override string SIPStringPart() => "Content-Encoding: " + Util.InnerSepPrintObjectList(ContentCoding.Cast<object>(), ", ");

        public ContentEncoding SIPClone()
        {
            // Copies the coding names into a new array sized by Count(), so the clone keeps its
            // own list even if the original sequence changes later.
            var cc = new string[ContentCoding.Count()];
            var i = 0;
            foreach (var c in ContentCoding)
            {
                cc[i++] = c;
            }
            return new ContentEncoding(cc);
        }

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as ContentEncoding;
            if (that == null) return false;
            // Codings are compared through EnumUtils.StructuralEquality.
            if (!EnumUtils.StructuralEquality(ContentCoding, that.ContentCoding)) return false;

            return true;
        }
    }
}
