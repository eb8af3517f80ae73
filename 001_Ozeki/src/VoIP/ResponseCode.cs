namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP response status codes that the user agents answer with.
    /// </summary>
    public static class ResponseCode
    {
        public const int OK = 200;
        public const int BadRequest = 400;
        public const int NotFound = 404;
        public const int MethodNotAllowed = 405;
        public const int RequestEntityTooLarge = 413;
        public const int RequestURITooLarge = 414;
        public const int CallLegOrTransactionDoesNotExist = 481;
        public const int TooManyHops = 483;
        public const int RequestTerminated = 487;
        public const int MessageTooLarge = 513;
    }
}
