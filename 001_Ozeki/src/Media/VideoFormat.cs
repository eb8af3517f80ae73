namespace Ozeki.Media
{
    /// <summary>
    /// Format of video data: encoding, frame rate, frame size and pixel layout.
    /// </summary>
    public class VideoFormat
    {
        public VideoType CodecType { get; private set; }

        public double FrameRate { get; private set; }

        /// <summary>
        /// The highest frame rate of the format, which is its frame rate.
        /// </summary>
        public double MaxFramerate
        {
            get { return FrameRate; }
        }

        public OzResolution Resolution { get; private set; }

        public OzPixelFormat PixelFormat { get; private set; }

        /// <summary>
        /// The frame width in pixels; 0 when the format has no resolution.
        /// </summary>
        public int Width
        {
            get { return Resolution == null ? 0 : Resolution.Width; }
        }

        /// <summary>
        /// The frame height in pixels; 0 when the format has no resolution.
        /// </summary>
        public int Height
        {
            get { return Resolution == null ? 0 : Resolution.Height; }
        }

        public VideoFormat(VideoType videoType)
            : this(videoType, 0, null, OzPixelFormat.Undefined)
        {
        }

        public VideoFormat(VideoType videoType, OzResolution resolution, OzPixelFormat pixelFormat)
            : this(videoType, 0, resolution, pixelFormat)
        {
        }

        public VideoFormat(VideoType videoType, double frameRate, OzResolution resolution, OzPixelFormat pixelFormat)
        {
            CodecType = videoType;
            FrameRate = frameRate;
            Resolution = resolution;
            PixelFormat = pixelFormat;
        }

        /// <summary>
        /// Format of a video codec, given by its payload type.
        /// </summary>
        public VideoFormat(CodecPayloadType payloadType, double frameRate, OzResolution resolution, OzPixelFormat pixelFormat)
            : this(payloadType.ToVideoType(), frameRate, resolution, pixelFormat)
        {
        }

        public override bool Equals(object obj)
        {
            var other = obj as VideoFormat;
            if (other == null)
                return false;
            return CodecType == other.CodecType && FrameRate == other.FrameRate && PixelFormat == other.PixelFormat
                && object.Equals(Resolution, other.Resolution);
        }

        public override int GetHashCode()
        {
            return ((int)CodecType * 31 + FrameRate.GetHashCode()) * 31 + (int)PixelFormat;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} fps {2} {3}", CodecType, FrameRate, Resolution, PixelFormat);
        }
    }
}
