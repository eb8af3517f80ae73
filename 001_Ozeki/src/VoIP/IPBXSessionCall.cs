namespace Ozeki.VoIP
{
    /// <summary>
    /// A PBX call that also takes part in a session, as one of its legs.
    /// </summary>
    public interface IPBXSessionCall : IPBXCall, ISessionCall
    {
    }
}
