/*
 * Models the Content-Disposition header: a disposition type, either one of the known kinds or an
 * extension token, plus generic parameters. The enum constructor fills the token from the type,
 * while the string constructor marks the header as an extension with the given token. Cloning
 * picks the matching constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal sealed class ContentDisposition : Header, ISIPCloneable<ContentDisposition>
    {
        public DispType DispType { get; private set; }

        public string DispTypeToken { get; private set; }

        public IEnumerable<GenericParam> DispParam { get; private set; }

        public ContentDisposition(DispType dispType, IEnumerable<GenericParam> dispParam)
        {
            // Extension needs a token, so it is only accepted through the string constructor.
            if (dispType == DispType.Extension)
                throw new ArgumentException("DispType cannot be extension!");

            DispType = dispType;
            DispParam = dispParam;

            // Alert, Icon, Render and Session map to their lowercase tokens.
            switch (dispType)
            {
                case DispType.Alert:
                    DispTypeToken = "alert";
                    break;
                case DispType.Icon:
                    DispTypeToken = "icon";
                    break;
                case DispType.Render:
                    DispTypeToken = "render";
                    break;
                case DispType.Session:
                    DispTypeToken = "session";
                    break;

            }
        }

        public ContentDisposition(string dispToken, IEnumerable<GenericParam> dispParam)
        {
            DispType = DispType.Extension;
            DispTypeToken = dispToken;
            DispParam = dispParam;
        }

        public override HeaderType HeaderType => HeaderType.ContentDisposition;

        public override string SIPStringPart() =>
            "Content-Disposition:" + DispTypeToken + Util.FirstSepPrintList(DispParam.Cast<ISIPMessagePart>(), ';');

        /// <summary>
        /// Choosing the constructor by DispType keeps extension headers from hitting the
        /// ArgumentException in the enum constructor.
        /// </summary>
        public ContentDisposition SIPClone() => DispType != DispType.Extension
            ? new ContentDisposition(DispType, SIPClonableUtils.SIPCloneEnum(DispParam))
            : new ContentDisposition(DispTypeToken, SIPClonableUtils.SIPCloneEnum(DispParam));

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as ContentDisposition;
            if (that == null) return false;
            // Type, token and parameters must all match. Parameters are compared through
            // EnumUtils.StructuralEquality.
            if (!DispType.Equals(that.DispType)) return false;
            if (!DispTypeToken.Equals(that.DispTypeToken)) return false;
            if (!EnumUtils.StructuralEquality(DispParam, that.DispParam)) return false;

            return true;
        }
    }
}
