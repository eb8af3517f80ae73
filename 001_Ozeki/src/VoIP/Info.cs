/*
 * Holds an absolute URI with info parameters, rendered with the URI in double quotes and a space
 * before the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class Info : ISIPMessagePart, ISIPCloneable<Info>
    {
        public string AbsoluteUri { get; private set; }

        public IEnumerable<GenericParam> InfoParam { get; private set; }

        public Info(string au, IEnumerable<GenericParam> infoParam)
        {
            AbsoluteUri = au;
            InfoParam = infoParam;
        }

        public string SIPStringPart() => "\"" + AbsoluteUri + "\" " + Util.FirstSepPrintList(InfoParam.Cast<ISIPMessagePart>(), ';');

        /// <summary>
        /// Parameters are cloned through SIPClonableUtils.SIPCloneEnum.
        /// </summary>
        public Info SIPClone() => new Info(AbsoluteUri, SIPClonableUtils.SIPCloneEnum(InfoParam));

        public override bool Equals(object obj)
        {
            var that = obj as Info;
            if (that == null) return false;

            // The URI must match exactly, and each info parameter here must be found in the other
            // list, regardless of order.
            if (!AbsoluteUri.Equals(that.AbsoluteUri)) return false;
            foreach (var g in InfoParam)
            {
                if (!that.InfoParam.Contains(g)) return false;
            }

            return true;
        }
    }
}
