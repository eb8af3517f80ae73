namespace Ozeki.Network
{
    /// <summary>
    /// Attribute type codes as written on the wire. Codes below 0x8000 must be understood by the
    /// receiver, while codes from 0x8000 up may be skipped when unknown.
    /// </summary>
    internal enum AttributeType
    {
        /// RFC3489 - Classic STUN
        ///<summary>
        /// The MAPPED-ADDRESS attribute indicates the mapped (server reflexive)
        /// transport address mapped by the NAT that the message from the server
        /// was sent through
        /// </summary>
        MAPPED_ADDRESS = 0x0001,
        RESPONSE_ADDRESS = 0x0002,
        ///<summary>
        /// The CHANGE-REQUEST attribute is used by the client to request that the
        /// server use a different address and/or port when sending the response
        /// </summary>
        CHANGE_REQUEST = 0x0003,
        ///<summary>
        /// The SOURCE-ADDRESS attribute is present in Binding Responses.  It
        /// indicates the source IP address and port that the server is sending
        /// the response from.
        /// </summary>
        SOURCE_ADDRESS = 0x0004,
        ///<summary>
        /// The source address is used by the client for Test III.
        /// </summary>
        CHANGED_ADDRESS = 0x0005,
        USERNAME = 0x0006,
        PASSWORD = 0x0007,
        ///<summary>
        /// The MESSAGE-INTEGRITY attribute contains an HMAC-SHA1 [13] of the STUN
        /// message. An HMAC is a way to compute a fingerprint of a message and a
        /// secret key.  The fingerprint can be checked by a receiver; only those who
        /// know the secret key would be able to compute it correctly.  The
        /// HMAC-SHA1 [13] calculation covers the message up to but excluding the
        /// MESSAGE-INTEGRITY attribute itself.
        /// </summary>
        MESSAGE_INTEGRITY = 0x0008,
        ///<summary>
        /// The ERROR-CODE attribute is used in error response messages.  It
        /// contains a numeric error code value in the range of 100 to 699.
        /// </summary>
        ERROR_CODE = 0x0009,
        UNKNOWN_ATTRIBUTES = 0x000A,
        REFLECTED_FROM = 0x000B,
        REALM = 0x0014,
        NONCE = 0x0015,
        /// <summary>
        /// The address in this attribute is XOR-ed with the magic cookie, unlike the plain address
        /// in MAPPED_ADDRESS.
        /// </summary>
        XOR_MAPPED_ADDRESS = 0x0020,
        /// <summary>
        /// This attribute contains the ASCII representation of the application
        /// name or version number.
        /// </summary>
        SOFTWARE = 0x8022,
        ALTERNATE_SERVER = 0x8023,
        FINGERPRINT = 0x8028,

        /// RFC5766 - TURN
        CHANNEL_NUMBER = 0x000C,
        LIFETIME = 0x000D,
        XOR_PEER_ADDRESS = 0x0012,
        DATA = 0x0013,
        XOR_RELAYED_ADDRESS     = 0x0016,
        EVEN_PORT = 0x0018,
        REQUESTED_TRANSPORT = 0x0019,
        DONT_FRAGMENT = 0x001A,
        RESERVATION_TOKEN = 0x0022,
        CONNECTION_ID = 0x002A, // RFC6062

        /// Unassigned values.
        /// Discussed in TURN RFC Draft 03, September 30, 2007
        MS_ALTERNATE_SERVER = 0x000E,
        MS_MAGIC_COOKIE = 0x000F,
        MS_BANDWIDTH = 0x0010,
        MS_DESTINATION_ADDRESS = 0x0011,
        /// <summary>
        /// This shares 0x0012 with XOR_PEER_ADDRESS. MS_NONCE and MS_REALM share 0x0014 and 0x0015
        /// with REALM and NONCE. A switch cannot list both names of a pair, and ToString may print
        /// either one.
        /// </summary>
        MS_REMOTE_ADDRESS = 0x0012,
        MS_NONCE = 0x0014,
        MS_REALM = 0x0015,

        /// Extensions
        MS_VERSION = 0x8008,
        MS_XOR_MAPPED_ADDRESS = 0x8020,
        MS_SEQUENCE_NUMBER = 0x8030,
        MS_SERVICE_QUALITY = 0x8055,
        PRIORITY              = 0x0024,
        USE_CANDIDATE         = 0x0025,
        ICE_CONTROLLED        = 0x8029,
        ICE_CONTROLLING       = 0x802A
    }
}
