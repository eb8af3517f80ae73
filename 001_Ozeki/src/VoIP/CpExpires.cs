/*
 * Contact parameter "expires" holding its integer value, e.g. 3600 becomes name "expires" with
 * value "3600".
 */
using System;

namespace Ozeki.VoIP
{
    internal class CpExpires : ContactParams
    {
        public int ExpiresValue { get; private set; }

        public CpExpires(int v) : base("expires", v.ToString())
        {
            ExpiresValue = v;
        }

        public override bool Equals(object obj)
        {
            var that = obj as CpExpires;
            if (that == null) return false;
            // Only the integer is compared, since the constructor fixes the name.
            if (!ExpiresValue.Equals(that.ExpiresValue)) return false;

            return true;
        }
    }
}
