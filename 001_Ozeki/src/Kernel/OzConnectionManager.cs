namespace Ozeki
{
    /// <summary>
    /// The kernel's connections.
    /// </summary>
    public class OzConnectionManager : OzItemManager<OzC>
    {
        public static OzConnectionManager Instance { get; } = new OzConnectionManager();
    }
}
