namespace Ozeki
{
    /// <summary>
    /// How important a log entry is. Error to Debug carry the syslog severities (RFC 5424), so an
    /// entry's level is its syslog severity; the more detailed levels follow Debug. The parts name
    /// some levels in more than one way; those names stand for the same level.
    /// </summary>
    public enum LogLevel
    {
        Error = 3,
        Warning = 4,
        Notice = 5,
        Info = 6,
        Debug = 7,
        Routine = 8,
        Detail = 9,
        Verbose = 10,
        SIP = 11,
        Trace = 12,

        ERROR = Error,
        Warn = Warning,
        Information = Info,
        Message = Info,
        EXTENDED = Detail,
        VERBOSE = Verbose,
        FULL = Trace
    }
}
