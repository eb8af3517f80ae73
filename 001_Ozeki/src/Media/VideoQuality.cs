namespace Ozeki.Media
{
    /// <summary>
    /// How the sent video is sized: Auto offers every size the negotiated H.264 level allows and
    /// FULL only the largest.
    /// </summary>
    public enum VideoQuality
    {
        Auto,
        FULL,
    }
}
