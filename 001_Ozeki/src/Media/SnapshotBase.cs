namespace Ozeki.Media
{
    /// <summary>
    /// A frame kept as a still picture; ToImage gives it as the platform's image.
    /// </summary>
    public abstract class SnapshotBase
    {
        protected readonly object _sync = new object();

        /// <summary>
        /// The image made by ToImage, kept for later calls.
        /// </summary>
        protected object cachedImage;

        public VideoData VideoData { get; private set; }

        protected SnapshotBase(VideoData data)
        {
            VideoData = data;
        }

        public abstract object ToImage();
    }
}
