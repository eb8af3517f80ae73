/*
 * Carries the details of one SIP request being authenticated: the client's instance info, the
 * dialog and header values, and whether it is an in-dialog request. Equality and hashing use only
 * the instance's transport and identity, so two requests from the same client over the same
 * transport count as equal.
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
        
        public bool IsMidDialogRequest { get; internal set; } //Used to determined whether the requests are in-dialog or out of the dialog requests

        /// <summary>
        /// Two infos match when transport and identity match. ID, CSeq, CallID, From, To and the
        /// other request fields are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RequestAuthenticationInfo;
            if (other == null)
                return false;
            if (!InstanceInfo.Transport.Equals(other.InstanceInfo.Transport))
                return false;
            if (!InstanceInfo.Identity.Equals(other.InstanceInfo.Identity))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Sums the same two hashes that Equals compares, so infos that are equal also hash
            // alike.
            return InstanceInfo.Transport.GetHashCode() + InstanceInfo.Identity.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}@{1}", From, InstanceInfo.Transport.RemoteEndPoint);
        }

        /// <summary>
        /// Nonce comes from the base class. An empty ContentType, From or To does not make the info
        /// invalid.
        /// </summary>
        internal bool IsValid()
        {
            if (string.IsNullOrEmpty(ID))
                return false;
            if (string.IsNullOrEmpty(Nonce))
                return false;
            if (string.IsNullOrEmpty(RequestMethod))
                return false;
            if (string.IsNullOrEmpty(CallID))
                return false;
            return true;
        }
    }
}
