/*
 * Models the Content-Language header as a list of language tags, each rendering itself, joined
 * with ", " after the header name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal sealed class ContentLanguage : Header, ISIPCloneable<ContentLanguage>
    {
        public IEnumerable<LanguageTag> LanguageTag { get; private set; }

        public ContentLanguage(IEnumerable<LanguageTag> languageTag)
        {
            LanguageTag = languageTag;
        }

        public override HeaderType HeaderType => HeaderType.ContentLanguage;

        public override string SIPStringPart() => "Content-Language: " + Util.InnerSepPrintList(LanguageTag.Cast<ISIPMessagePart>(), ", ");

        /// <summary>
        /// Tags are cloned through SIPClonableUtils.SIPCloneEnum.
        /// </summary>
        public ContentLanguage SIPClone() => new ContentLanguage(SIPClonableUtils.SIPCloneEnum(LanguageTag));

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as ContentLanguage;
            if (that == null) return false;
            // Tag lists are compared through EnumUtils.StructuralEquality.
            if (!EnumUtils.StructuralEquality(LanguageTag, that.LanguageTag)) return false;

            return true;
        }
    }
}
