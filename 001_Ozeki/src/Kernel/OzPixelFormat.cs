namespace Ozeki
{
    /// <summary>
    /// How an image's or a video frame's pixels are laid out.
    /// </summary>
    public enum OzPixelFormat
    {
        Undefined,
        Format16bppRgb565,
        Format16bppArgb1555,
        Format24bppRgb,
        Format32bppArgb,
        I420,
        RGB = Format24bppRgb,
        ARGB = Format32bppArgb,
        Argb32 = Format32bppArgb
    }
}
