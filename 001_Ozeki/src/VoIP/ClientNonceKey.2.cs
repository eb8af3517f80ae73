/*
 * Dictionary key that pairs a SIP client identity with a request method. Two keys are equal when
 * both ClientInfo and Method match, and the hash adds their two hash codes.
 */
namespace Ozeki.VoIP
{
    internal class ClientNonceKey
    {
        public SIPClientID ClientInfo { get; set; }
        public string Method { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ClientNonceKey;
            if (other == null) return false;
            if (!other.ClientInfo.Equals(ClientInfo)) return false;
            if (this.Method != other.Method) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return ClientInfo.GetHashCode() + this.Method.GetHashCode();
        }
    }
}
