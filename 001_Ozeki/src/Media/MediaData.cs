namespace Ozeki.Media
{
    /// <summary>
    /// A piece of media (audio or video) with its time stamp.
    /// </summary>
    public abstract class MediaData
    {
        public abstract MediaType MediaType { get; }

        public byte[] Data { get; protected set; }

        /// <summary>
        /// Media time of the data, in the units of the sender's TimeMapper (milliseconds by
        /// default).
        /// </summary>
        public uint Timestamp { get; protected set; }

        protected MediaData(byte[] data, uint timestamp)
        {
            Data = data;
            Timestamp = timestamp;
        }
    }
}
