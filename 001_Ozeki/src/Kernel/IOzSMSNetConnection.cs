namespace Ozeki
{
    /// <summary>
    /// A connection that sends and receives SMS through a network.
    /// </summary>
    public interface IOzSMSNetConnection
    {
    }
}
