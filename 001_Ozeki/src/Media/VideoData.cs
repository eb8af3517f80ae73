namespace Ozeki.Media
{
    /// <summary>
    /// A video frame (or encoded video) in the given format.
    /// </summary>
    public class VideoData : MediaData
    {
        public VideoFormat Format { get; private set; }

        public override MediaType MediaType
        {
            get { return MediaType.Video; }
        }

        public VideoData(VideoFormat format, byte[] data, uint timestamp)
            : base(data, timestamp)
        {
            Format = format;
        }
    }
}
