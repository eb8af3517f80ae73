/*
 * Holds an absolute URI with generic parameters and renders it as the URI in angle brackets
 * followed by the parameters, listed with ';'.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class ErrorUri : ISIPMessagePart, ISIPCloneable<ErrorUri>
    {
        public string AbsoluteUri { get; private set; }

        public IEnumerable<GenericParam> GenericParams { get; private set; }

        public ErrorUri(string au, IEnumerable<GenericParam> gp)
        {
            AbsoluteUri = au;
            GenericParams = gp;
        }

        public string SIPStringPart() => "<" + AbsoluteUri + ">" + Util.FirstSepPrintList(GenericParams.Cast<ISIPMessagePart>(), ';');

        /// <summary>
        /// Parameters are cloned through SIPClonableUtils.SIPCloneEnum.
        /// </summary>
        public ErrorUri SIPClone() => new ErrorUri(AbsoluteUri, SIPClonableUtils.SIPCloneEnum(GenericParams));

        public override bool Equals(object obj)
        {
            var that = obj as ErrorUri;
            if (that == null) return false;

            // The URI must match exactly, and every parameter here must occur in the other list,
            // regardless of order.
            if (!AbsoluteUri.Equals(that.AbsoluteUri)) return false;
            foreach (var g in GenericParams)
            {
                if (!that.GenericParams.Contains(g)) return false;
            }

            return true;
        }
    }
}
