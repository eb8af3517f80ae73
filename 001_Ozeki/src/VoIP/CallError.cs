using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Values 0 to 6 are SDK causes. From 400 up, each value equals its SIP status code, so a final
    /// response code casts straight to a member. A code with no member, e.g. 401, gives an unnamed
    /// value.
    /// </summary>
    public enum CallError
    {
        /// <summary>
        /// Nothing wrong
        /// </summary>
        [OzA_NiceTypeName("0 - No error")]
        NoError = 0,

        /// <summary>
        /// No response came from the other party to a request (BYE).
        /// </summary>
        [OzA_NiceTypeName("1 - No response received to a request (e.g. BYE) from the other party.")]
        NoResponse = 1,

        /// <summary>
        /// Incoming audio did not have proper RTP protocol
        /// </summary>
        [OzA_NiceTypeName("2 - Incorrect media protocol in SDP.")]
        SRTPError = 2,

        /// <summary>
        /// Used when the link to the remote address is lost, not for a SIP response code.
        /// </summary>
        [OzA_NiceTypeName("3 - Connection lost with the remote address.")]
        ConnectionError = 3,

        /// <summary>
        /// Could not parse the request or response
        /// </summary>
        [OzA_NiceTypeName("4 - The user-agent could not parse the message.")]
        ParseError = 4,

        /// <summary>
        /// General error
        /// </summary>
        [OzA_NiceTypeName("5 - Generic failure for a SIP request.")]
        RequestFailure = 5,

        /// <summary>
        /// Unexpected error occurred.
        /// </summary>
        [OzA_NiceTypeName("6 - Unexpected error occurred.")]
        UnknownError = 6,

        /// <summary>
        /// Code 400 is used for sending bad syntax or unidentifiable request to a server.
        /// </summary>
        [OzA_NiceTypeName("400 - The request could not be understood due to malformed syntax.")]
        BadRequest = 400,

        /// <summary>
        /// Code 403 indicates that the server refuses to fulfill the request.
        /// This response may be used by a proxy server when understanding a call setup request.
        /// The reason should be specified in the Warning header.
        /// </summary>
        [OzA_NiceTypeName("403 - The server understood the request, but is refusing to fulfill it.")]
        Forbidden = 403,

        /// <summary>
        /// Code 404 is used when the recipient of a call setup message can not be identified or that recipient's address would not be able to return responses.
        /// </summary>
        [OzA_NiceTypeName("404 - The server has definitive information that the user does not exist at the domain specified in the Request-URI.")]
        NotFound = 404,

        /// <summary>
        /// Code 408 is used in the situation where a client makes a request and the server takes to long to respond.
        /// At that time the server is busy with other thinghs or is down for some time.
        /// </summary>
        [OzA_NiceTypeName("408 - The server could not produce a response within a suitable amount of time.")]
        RequestTimedOut = 408,

        /// <summary>
        /// This response MUST be returned by a server if a user has previously registered at the server but the queried user no longer has an address at the server
        /// </summary>
        [OzA_NiceTypeName("410 - The requested resource is no longer available at the server and no forwarding address is known.")]
        Gone = 410,

        /// <summary>
        /// The server is refusing to service the request because the message body of the request is in a format not supported by the server for the requested method.
        /// The server MUST return a list of acceptable formats using the Accept, Accept-Encoding, or Accept-Language header field, 
        /// depending on the specific problem with the content.
        /// UAC processing of this response is described in Section 8.1.3.5. SDK can not process the message body
        /// </summary>
        [OzA_NiceTypeName("415 - The server is refusing to service the request because the message body of the request is in a format not supported by the server for the requested method.")]
        UnsupportedMediaType = 415,

        /// <summary>
        /// 4xx codes are failures of this request at this server, and another target or a changed
        /// request may succeed.
        /// </summary>
        [OzA_NiceTypeName("480 - The callee's end system was contacted successfully but the callee is currently unavailable.")]
        TemporarilyUnavailable = 480,

        /// <summary>
        /// 481 is returned when a request names a dialog the receiver does not know, e.g. a BYE
        /// after the call ended.
        /// </summary>
        [OzA_NiceTypeName("481 - This status indicates that the UAS received a request that does not match any existing dialog.")]
        CallDoesNotExist = 481,

        [OzA_NiceTypeName("484 - The server received a request with a Request-URI that was incomplete.")]
        AddressIncomplete = 484,

        /// <summary>
        /// BusyHere error is used when a call setup respond of the callee is busy
        /// </summary>
        [OzA_NiceTypeName("486 - The callee's end system was contacted successfully, but the callee is currently not willing or able to take additional calls at this end system.")]
        BusyHere = 486,

        /// <summary>
        /// 488 rejects the offer only at this endpoint. Compare 606, which rejects it everywhere.
        /// </summary>
        [OzA_NiceTypeName("488 - The session description such as the bandwidth, addressing type or codecs were not acceptable.")]
        NotAcceptableHere = 488,

        /// <summary>
        /// 491 answers a request sent while another one on the same dialog is still pending, and
        /// both sides wait before retrying.
        /// </summary>
        [OzA_NiceTypeName("491 - There is a pending request within the same call.")]
        RequestPending = 491,

        /// <summary>
        /// 5xx codes report a server failure rather than a fault in the request.
        /// </summary>
        [OzA_NiceTypeName("500 - The server encountered an unexpected condition that prevented it from fulfilling the request.")]
        ServerInternalError = 500,

		/// <summary>
		/// The call-set-up module did not support an operation requested in call-set-up
		/// </summary>
        [OzA_NiceTypeName("501 - The server does not support the functionality required to fulfill the request.")]
        NotImplemented = 501,

        [OzA_NiceTypeName("502 - The server, while acting as a gateway or proxy, received an invalid response from the downstream server it accessed in attempting to fulfill the request.")]
        BadGateway = 502,

        [OzA_NiceTypeName("")]
        ServiceUnavailable = 503,

        /// <summary>
        /// 504 comes from a proxy that got no timely answer downstream. In contrast, 408 means the
        /// request timed out at the server itself.
        /// </summary>
        [OzA_NiceTypeName("504 - The server did not receive a timely response from an external server it accessed in attempting to process the request.")]
        ServerTimeout = 504,

        /// <summary>
        /// The server was unable to process the request since the message length exceeded its capabilities
        /// </summary>
        [OzA_NiceTypeName("513 - The server was unable to process the request since the message length exceeded its capabilities.")]
        MessageTooLarge = 513,

        /// <summary>
        /// 6xx codes are final for every location. Unlike 486, 600 means busy everywhere.
        /// </summary>
        [OzA_NiceTypeName("600 - The callee's end system was contacted successfully but the callee is busy and does not wish to take the call at this time.")]
        BusyEverywhere = 600,

        /// <summary>
        /// 603 is an explicit decline by the callee, not a busy state.
        /// </summary>
        [OzA_NiceTypeName("603 - The callee's machine was successfully contacted but the user explicitly does not wish to or cannot participate.")]
        GlobalFailureDecline = 603,

        [OzA_NiceTypeName("")]
        DoesNotExistAnywhere = 604,

        [OzA_NiceTypeName("606 - The session description such as the bandwidth, addressing type or codecs were not acceptable.")]
        GlobalFailureNotAcceptable = 606,

        /// <summary>
        /// This is the highest value in the enum and the top of the 6xx class.
        /// </summary>
        [OzA_NiceTypeName("699 - The server has definitive information about a particular user, not just the particular instance.")]
        GlobalFailure = 699,
    }
}
