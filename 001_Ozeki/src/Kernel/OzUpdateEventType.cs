namespace Ozeki
{
    /// <summary>
    /// What happened to an item that tells of its updates.
    /// </summary>
    public enum OzUpdateEventType
    {
        Loaded,
        Modified
    }
}
