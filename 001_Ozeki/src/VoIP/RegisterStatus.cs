namespace Ozeki.VoIP
{
    /// <summary>
    /// Result of a REGISTER handled by the PBX host. The values are the SIP status codes sent
    /// back to the registering client.
    /// </summary>
    public enum RegisterStatus
    {
        OK = 200,
        ServiceUnavailable = 503
    }
}
