/*
 * A Via header parameter that is either one of the known kinds (branch, ttl, received or maddr) or
 * an extension keyed by its own name.
 */
using System;

namespace Ozeki.VoIP
{
    public class ViaParams : GenericParam, ISIPCloneable<ViaParams>
    {
        public ViaParamsType ViaType { get; private set; }

        public string ViaToken => Name;

        /// <summary>
        /// A free-form name always marks the parameter as Extension.
        /// </summary>
        public ViaParams(string t, string val) : base(t, val)
        {
            ViaType = ViaParamsType.Extension;
        }

        /// <summary>
        /// Only the four known kinds have a name here, so passing Extension throws
        /// ArgumentException from ViaTypeString.
        /// </summary>
        public ViaParams(ViaParamsType viaType, string val) : base(ViaTypeString(viaType), val)
        {
            ViaType = viaType;
        }

        public static string ViaTypeString(ViaParamsType v)
        {
            if (v == ViaParamsType.Branch)
                return "branch";
            if (v == ViaParamsType.Ttl)
                return "ttl";
            if (v == ViaParamsType.Received)
                return "received";
            if (v == ViaParamsType.MAddr)
                return "maddr";

            // should never happen
            throw new ArgumentException("ViaTypeString found wrong parameter : " + v);
        }

        /// <summary>
        /// This is declared with new, not override, so a call through a GenericParam reference runs
        /// GenericParam.SIPClone and returns a plain GenericParam.
        /// </summary>
        public new ViaParams SIPClone()
        {
            if (ViaType == ViaParamsType.Extension)
                return new ViaParams(Name, Value);
            // The branch is copied with its "z9hG4bK" prefix, so a response built from the cloned
            // Via keeps the request's transaction ID.
            if (ViaType == ViaParamsType.Branch)
                return new ViaParams(ViaType, Value);

            return new ViaParams(ViaType, Value);
        }

        public static ViaParams Branch(string val)
        {
            // The prefix is added only when missing, e.g. "abc" gives "z9hG4bKabc" and
            // "z9hG4bKabc" stays as is.
            if (val.StartsWith("z9hG4bK"))
                return new ViaParams(ViaParamsType.Branch, val);
            return new ViaParams(ViaParamsType.Branch, "z9hG4bK" + val);
        }

        public override bool Equals(object obj)
        {
            var that = obj as ViaParams;
            if (that == null) return false;
            // Kind and token must match before GenericParam.Equals checks name and value.
            if (!ViaType.Equals(that.ViaType)) return false;
            if (!ViaToken.Equals(that.ViaToken)) return false;

            return base.Equals(obj);
        }
    }
}
