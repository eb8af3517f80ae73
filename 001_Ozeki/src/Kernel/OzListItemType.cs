namespace Ozeki
{
    /// <summary>
    /// Whether a list's parts stand under or beside each other.
    /// </summary>
    public enum OzListItemType
    {
        Vertical,
        Horizontal
    }
}
