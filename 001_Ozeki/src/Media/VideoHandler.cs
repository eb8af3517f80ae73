using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// A component in the middle of a video chain: it receives video, works on it and sends the
    /// result on with SendData.
    /// </summary>
    public abstract class VideoHandler : VideoSender, IVideoReceiver
    {
        private List<VideoFormat> _receiveFormats = new List<VideoFormat>();

        public List<VideoFormat> ReceiveFormats
        {
            get { return _receiveFormats; }
        }

        /// <summary>
        /// Sets the formats the handler accepts.
        /// </summary>
        protected void SetSupportedFormats(VideoFormat[] formats)
        {
            _receiveFormats = formats == null ? new List<VideoFormat>() : formats.ToList();
        }

        public abstract void OnDataReceived(object sender, VideoData data);

        /// <summary>
        /// Sends video on to the connected receivers.
        /// </summary>
        protected void SendData(VideoData data)
        {
            SendMediaData(data);
        }
    }
}
