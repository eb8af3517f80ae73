/*
 * Key for looking up a client's nonce, built from the client's identity, its auth name and the
 * request method.
 */
using System;

namespace Ozeki.VoIP
{
    internal class ClientNonceKey
    {
        public SIPClientID ClientInfo { get; set; }
        public string Method { get; set; }

        public override bool Equals(object obj)
        {
            ClientNonceKey other = obj as ClientNonceKey;
            if (other == null)
                return false;
            // Identities are compared with ContactCompare rather than Equals, while the auth name
            // and the method must match exactly, case included.
            if (!InternalSIPAddressEx.ContactCompare(ClientInfo.Identity, other.ClientInfo.Identity))
                return false;
            if (ClientInfo.AuthName != other.ClientInfo.AuthName)
                return false;
            if (Method != other.Method)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ClientInfo.Identity, ClientInfo.AuthName, Method);
        }
    }
}
