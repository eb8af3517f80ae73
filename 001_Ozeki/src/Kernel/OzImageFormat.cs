namespace Ozeki
{
    /// <summary>
    /// The file format an image is saved in.
    /// </summary>
    public enum OzImageFormat
    {
        Jpeg,
        Png
    }
}
