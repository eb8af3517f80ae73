namespace Ozeki
{
    /// <summary>
    /// How important a log entry is, from the most detailed to the most severe. The parts name some
    /// levels in more than one way; those names stand for the same level.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Verbose,
        Detail,
        Routine,
        SIP,
        Info,
        Message,
        Notice,
        Warning,
        Error,

        FULL = Trace,
        VERBOSE = Verbose,
        EXTENDED = Detail,
        Information = Info,
        Warn = Warning,
        ERROR = Error
    }
}
