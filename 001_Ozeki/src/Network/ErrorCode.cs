namespace Ozeki.Network
{
    /// <summary>
    /// These are the STUN and TURN error codes. In ERROR-CODE the class is code / 100 and the
    /// number is code % 100, e.g. 438 is class 4, number 38.
    /// </summary>
    internal enum ErrorCode
    {
        //400	3489	Bad Request	The request message is invalid or malformed
        BadRequest = 400,

        //401	3489	Unauthorized	The user name and/or password need to be sent in the request using the USERNAME and PASSWORD attributes, respectively
        Unauthorized = 401,

        //420	3489	Unknown Attribute	The request message contained an unknown attribute
        UnknownAttribute = 420,

        //430	5389	Stale Credentials	The client is trying to reuse credentials for another destination or the password has changed in the server
        StaleCredentials = 430,

        //431	5389	Integrity Check Failure	The message-integrity check failed
        IntegrityCheckFailure = 431,

        //432	5389	Missing Username	The USERNAME attribute is not included in the request
        MissingUsername = 432,

        //433	5389	Use TLS	The client must use TLS
        UseTLS = 433,

        //600	3489	Global Failure	A global error occurred and client should not try again
        GlobalFailure = 600,

        /// <summary>
        /// Client is redirected to a different server
        /// </summary>
        TryAlternate = 300,

        ServerError = 500,

        /// <summary>
        /// Presented nonce is no longer valid
        /// </summary>
        StaleNonce = 438,

        /// <summary>
        /// Server refuses to fulfill the request
        /// </summary>
        Forbidden = 403,
        AllocationMismatch = 437,


        WrongCredentials = 441,
        UnsupportedTransportProtocol = 442,
        AllocationQuotaReached = 486,
        InsufficientCapacity = 508,

        /// <summary>
        /// 446 and 447 belong to the TCP relay extension used with Connect requests.
        /// </summary>
        ConnectionAlreadyExists = 446,
        ConnectionTimeoutOrFailure = 447,

        RoleConflict = 487
    }
}
