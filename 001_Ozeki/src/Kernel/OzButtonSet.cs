namespace Ozeki
{
    /// <summary>
    /// The buttons at the bottom of a form.
    /// </summary>
    public enum OzButtonSet
    {
        OkCancel,
        Cancel
    }
}
