namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a Via header parameter; Default, Extension and ViaExtension name the one kind of
    /// parameter without a fixed name (rport, for example).
    /// </summary>
    public enum ViaParamsType
    {
        Default,
        Branch,
        Received,
        MAddr,
        Ttl,
        Extension = Default,
        ViaExtension = Default
    }
}
