namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a routing destination.
    /// </summary>
    public enum RoutingResultType
    {
        Extension,
        ClientRedirection,
        Disconnect
    }
}
