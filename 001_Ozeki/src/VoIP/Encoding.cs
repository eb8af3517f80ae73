/*
 * Holds one coding name together with accept parameters, and renders, clones and compares them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class Encoding : ISIPMessagePart, ISIPCloneable<Encoding>
    {
        public string Coding { get; private set; }

        public IEnumerable<GenericParam> AcceptParam { get; private set; }

        /// <summary>
        /// The single-argument form starts with an empty parameter array, so the text is just the
        /// coding name.
        /// </summary>
        public Encoding(string coding) : this(coding, new GenericParam[] { })
        {
        }

        public Encoding(string coding, IEnumerable<GenericParam> ap)
        {
            Coding = coding;
            AcceptParam = ap;
        }

        public string SIPStringPart() => Coding + Util.FirstSepPrintList(AcceptParam.Cast<ISIPMessagePart>(), ';');

        public Encoding SIPClone() => new Encoding(Coding, SIPClonableUtils.SIPCloneEnum(AcceptParam));

        public override bool Equals(object obj)
        {
            var that = obj as Encoding;
            if (that == null) return false;

            // Coding names must match by exact, case-sensitive string equality. Parameters are
            // matched by containment, with order ignored.
            if (!Coding.Equals(that.Coding)) return false;
            foreach (var g in AcceptParam)
            {
                if (!that.AcceptParam.Contains(g)) return false;
            }

            return true;
        }
    }
}
