namespace Ozeki.Common
{
    /// <summary>
    /// Progress of a file operation, passed by reference to OzAES.
    /// </summary>
    internal struct RawProgress
    {
    }
}
