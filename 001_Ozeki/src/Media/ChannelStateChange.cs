namespace Ozeki.Media
{
    /// <summary>
    /// One media channel's part in a change of the call type, as a call's media manager reports it
    /// through CallTypeChanged.
    /// </summary>
    public class ChannelStateChange
    {
    }
}
