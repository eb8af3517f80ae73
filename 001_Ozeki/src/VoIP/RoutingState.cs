namespace Ozeki.VoIP
{
    /// <summary>
    /// State of a call's routing: calling, or why the last destination failed.
    /// </summary>
    public enum RoutingState
    {
        Calling,
        Busy,
        NotFound,
        NoAnswer,
        Error
    }
}
