namespace Ozeki.Media
{
    /// <summary>
    /// Format of video data: encoding, frame rate, frame size and pixel layout.
    /// </summary>
    public class VideoFormat
    {
        public VideoType CodecType { get; private set; }

        public double FrameRate { get; private set; }

        public OzResolution Resolution { get; private set; }

        public OzPixelFormat PixelFormat { get; private set; }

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
