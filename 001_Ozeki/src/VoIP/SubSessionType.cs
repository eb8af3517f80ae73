namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a PBX subsession, used in logger names.
    /// </summary>
    public enum SubSessionType
    {
        Switch,
        P2P,
        Relay,
        RelayCaller,
        RelayCallee
    }
}
