namespace Ozeki
{
    /// <summary>
    /// Marks a configuration whose changes are reported to the GUI.
    /// </summary>
    public interface IOzUpdateNotification
    {
    }
}
