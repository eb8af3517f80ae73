namespace Ozeki.Network
{
    /// <summary>
    /// Return code used in DNS Response messages.
    /// </summary>
    public enum ReturnCode
    {
	    /// <summary>
	    /// The query was successful.
	    /// </summary>
        [OzA_NiceTypeName("Success")]
        Success = 0,
	    /// <summary>
	    /// The replying name server was unable to interpret the query.
	    /// </summary>
        [OzA_NiceTypeName("FormatError")]
        FormatError = 1,
	    /// <summary>
	    /// The replying name server encountered an unknown error.
	    /// </summary>
        [OzA_NiceTypeName("ServerFailure")]
        ServerFailure = 2,
	    /// <summary>
	    /// The name server authoritative refers to does not exist.
	    /// </summary>
        [OzA_NiceTypeName("NameError")]
        NameError = 3,
	    /// <summary>
	    /// The replying name server doesn't support the query type. 
	    /// </summary>
        [OzA_NiceTypeName("NotImplemented")]
        NotImplemented = 4,
	    /// <summary>
	    /// The replying name server is unwilling to fulfill the request.
	    /// </summary>
        [OzA_NiceTypeName("Refused")]
        Refused = 5,
	    /// <summary>
	    /// This return code is reserved for future expansion.
	    /// </summary>
        [OzA_NiceTypeName("Other")]
        Other = 6,
    }
}
