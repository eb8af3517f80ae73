namespace Ozeki.Vision
{
    /// <summary>
    /// A platform's image processer (a detector) that an image processer handler runs on frames.
    /// </summary>
    public interface IImageProcesserWrapper
    {
    }
}
