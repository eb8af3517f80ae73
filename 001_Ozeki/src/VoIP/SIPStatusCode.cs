namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP status codes as plain integers, for the message factory and response checks.
    /// </summary>
    public static class SIPStatusCode
    {
        public const int OK = 200;
        public const int Accepted = 202;
        public const int BadRequest = 400;
        public const int IntervalTooBrief = 423;
        public const int CallTransactionDoesNotExist = 481;
        public const int BadEvent = 489;
    }
}
