namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a Via header parameter.
    /// </summary>
    public enum ViaParamsType
    {
        Default,
        Branch,
        Received,
        MAddr,
        Ttl,
        Extension,
        ViaExtension
    }
}
