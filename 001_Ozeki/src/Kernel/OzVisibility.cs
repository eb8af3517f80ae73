namespace Ozeki
{
    /// <summary>
    /// Whether a GUI element is shown.
    /// </summary>
    public enum OzVisibility
    {
        Visible,
        OzNo
    }
}
