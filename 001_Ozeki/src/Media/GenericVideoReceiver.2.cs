using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a receiver to use for custom VideoData objects
    /// </summary>
    public class GenericVideoReceiver : VideoReceiver
    {
        /// <summary>
        /// Returns the received VideoData
        /// </summary>
        public event EventHandler<VideoData> DataReceived;

        /// <summary>
        /// Instantiates a new receiver object to use with GenericVideoSender
        /// </summary>
        public GenericVideoReceiver()
        {
            // Only frames of video type GVA are accepted.
            this.SetReceiveFormats(new VideoFormat[] { new VideoFormat(VideoType.GVA) });
        }

        protected override void OnDataReceived(object sender, VideoData data)
        {
            // The delegate is copied to a local before invoking, so a concurrent unsubscribe
            // cannot null it.
            EventHandler<VideoData> dataReceived = this.DataReceived;
            if (dataReceived != null) dataReceived(this, data);
        }
    }
}
