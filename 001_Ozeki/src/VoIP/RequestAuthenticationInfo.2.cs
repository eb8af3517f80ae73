/*
 * Carries the data of a SIP request under authentication. Two instances are equal when their
 * instance info has equal transport and equal identity, whatever the other fields hold, and the
 * hash code follows the same rule so instances work as keys in hash-based collections.
 */
using System;

namespace Ozeki.VoIP
{
    public class RequestAuthenticationInfo : BaseAuthenticationInfo
    {
        public string ID { get; internal set; }
        public SIPUAInstanceInfo InstanceInfo { get; internal set; }
        public SIPAddress From { get; internal set; }
        public SIPAddress To { get; internal set; }
        public int CSeq { get; internal set; }
        public string RequestMethod { get; internal set; }
        public string CallID { get; internal set; }
        public string ContentType { get; internal set; }
        public bool IsMidDialogRequest { get; internal set; }

        public override bool Equals(object obj)
        {
            var other = obj as RequestAuthenticationInfo;
            if (other == null) return false;
            // Equality compares only transport and identity, as the hash does.
            if (!InstanceInfo.Transport.Equals(other.InstanceInfo.Transport)) return false;
            if (!InstanceInfo.Identity.Equals(other.InstanceInfo.Identity)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Sums the two hashes, so equal objects hash alike; a null InstanceInfo throws here
            // and in Equals.
            return InstanceInfo.Transport.GetHashCode() + InstanceInfo.Identity.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}@{1}", From, InstanceInfo.Transport.RemoteEndPoint);
        }

        internal bool IsValid()
        {
            // Nonce comes from the base class; a null or empty value in any of the four checked
            // fields makes the request invalid.
            if (string.IsNullOrEmpty(this.ID)) return false;
            if (string.IsNullOrEmpty(this.Nonce)) return false;
            if (string.IsNullOrEmpty(RequestMethod)) return false;
            if (string.IsNullOrEmpty(CallID)) return false;
            return true;
        }
    }
}
