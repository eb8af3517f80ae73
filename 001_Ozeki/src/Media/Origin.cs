using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The origin of a session description (the o= line): user name, session id and version,
    /// address type and address.
    /// </summary>
    public class Origin
    {
        public string Username { get; protected set; }

        public string SessionId { get; protected set; }

        public ulong SessionVersion { get; protected set; }

        public AddressType AddressType { get; protected set; }

        public string Address { get; protected set; }

        public Origin(string username, string sessionId, ulong sessionVersion, AddressType addressType, string address)
        {
            Username = username;
            SessionId = sessionId;
            SessionVersion = sessionVersion;
            AddressType = addressType;
            Address = address;
        }

        /// <summary>
        /// A plain Origin with the same values.
        /// </summary>
        public Origin Clone()
        {
            return new Origin(Username, SessionId, SessionVersion, AddressType, Address);
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3} {4}", Username, SessionId, SessionVersion, AddressType, Address);
        }
    }
}
