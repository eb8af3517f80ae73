namespace Ozeki
{
    /// <summary>
    /// An object that logs under a source of its own.
    /// </summary>
    public interface IOzLogSource
    {
        OzLogSource LogSource { get; }
    }
}
