namespace Ozeki.Media
{
    /// <summary>
    /// Represents a sender to use for custom VideoData objects
    /// </summary>
    public class GenericVideoSender : VideoSender
    {
        /// <summary>
        /// Sends the passed VideoData object through the defined VideoFormat
        /// </summary>
        /// <param name="data">The object containing the video samples</param>
        public void SendData(VideoData data)
        {
            // The frame is forwarded as it is, with no conversion.
            this.SendMediaData(data);
        }
    }
}
