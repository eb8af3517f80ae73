namespace Ozeki
{
    /// <summary>
    /// The operating system the program runs on.
    /// </summary>
    public enum OsType
    {
        Windows,
        Unix,
        Android
    }
}
