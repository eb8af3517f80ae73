namespace Ozeki.Vision
{
    /// <summary>
    /// A picture source that vision filters watch (a camera connection); its detections are reported
    /// under its name.
    /// </summary>
    public interface IOzVision
    {
        string Name { get; }
    }
}
