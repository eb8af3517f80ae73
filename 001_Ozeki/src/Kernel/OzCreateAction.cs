namespace Ozeki
{
    /// <summary>
    /// How an item came to its manager: made new, or loaded from the saved settings.
    /// </summary>
    public enum OzCreateAction
    {
        Created,
        Loaded
    }
}
