namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP method tokens, as written in the request line and the CSeq header.
    /// </summary>
    public static class SIPMethod
    {
        public const string SUBSCRIBE = "SUBSCRIBE";
        public const string NOTIFY = "NOTIFY";
    }
}
