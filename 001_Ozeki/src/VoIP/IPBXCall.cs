namespace Ozeki.VoIP
{
    /// <summary>
    /// A call of the PBX that a host or a virtual extension handles: answer, reject, hang up,
    /// hold, DTMF, messages, and the call's state and events.
    /// </summary>
    public interface IPBXCall : ICall
    {
    }
}
