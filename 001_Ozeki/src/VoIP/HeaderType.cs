/*
 * SIP header kinds, with Extension fixed at 0 and every other member numbered upward in the order
 * listed.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP Header type
    /// </summary>
    public enum HeaderType
    {
        /// <summary>
        /// Extension at 0 is the enum's default value; the other members take their numbers from
        /// their position, so inserting one in the middle shifts the value of every later header.
        /// </summary>
        Extension = 0,
        Accept,
        AcceptEncoding,
        AcceptLanguage,
        AlertInfo,
        Allow,
        AuthenticationInfo,
        Authorization,
        CallID,
        CallInfo,
        Contact,
        ContentDisposition,
        ContentEncoding,
        ContentLanguage,
        ContentLength,
        ContentType,
        CSeq,
        Date,
        ErrorInfo,
        Expires,
        From,
        InReplyTo,
        MaxForwards,
        MinExpires,
        MIMEVersion,
        Organization,
        Priority,
        ProxyAuthenticate,
        ProxyAuthorization,
        ProxyRequire,
        RecordRoute,
        ReplyTo,
        Require,
        RetryAfter,
        Route,
        Server,
        Subject,
        Supported,
        Timestamp,
        To,
        Unsupported,
        UserAgent,
        Via,
        Warning,
        WWWAuthenticate
    }
}
