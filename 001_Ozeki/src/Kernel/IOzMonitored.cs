namespace Ozeki
{
    /// <summary>
    /// An item whose state is shown on the monitor.
    /// </summary>
    public interface IOzMonitored
    {
    }
}
