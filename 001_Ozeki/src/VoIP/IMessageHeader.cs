namespace Ozeki.VoIP
{
    /// <summary>
    /// A header carried by a PBX Message between extensions.
    /// </summary>
    public interface IMessageHeader
    {
    }
}
