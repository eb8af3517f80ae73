namespace Ozeki
{
    /// <summary>
    /// Where a box stands in its row.
    /// </summary>
    public enum BoxPosition
    {
        Center
    }
}
