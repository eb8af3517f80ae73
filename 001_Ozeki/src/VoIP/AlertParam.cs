/*
 * Holds an absolute URI with generic parameters and renders it as the URI in angle brackets
 * followed by its parameters, listed with ';'.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class AlertParam : ISIPMessagePart, ISIPCloneable<AlertParam>
    {
        public string AbsoluteUri { get; private set; }

        public IEnumerable<GenericParam> GenericParam { get; private set; }

        public AlertParam(string absoluteUri, IEnumerable<GenericParam> genericParams)
        {
            AbsoluteUri = absoluteUri;
            GenericParam = genericParams;
        }

        public string SIPStringPart() => "<" + AbsoluteUri + ">" + Util.FirstSepPrintList(GenericParam.Cast<ISIPMessagePart>(), ';');

        public AlertParam SIPClone() => new AlertParam(AbsoluteUri, SIPClonableUtils.SIPCloneEnum(GenericParam));

        public override bool Equals(object obj)
        {
            var that = obj as AlertParam;
            if (that == null) return false;
            // The URI must match exactly. Parameters are matched by containment, so each one here
            // must be in the other list, regardless of order.
            if (!AbsoluteUri.Equals(that.AbsoluteUri)) return false;
            foreach (var g in GenericParam)
            {
                if (!that.GenericParam.Contains(g)) return false;
            }

            return true;
        }
    }
}
