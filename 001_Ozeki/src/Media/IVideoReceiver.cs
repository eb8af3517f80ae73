using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Takes video from the senders connected to it.
    /// </summary>
    public interface IVideoReceiver
    {
        /// <summary>
        /// The formats the receiver accepts, the preferred first.
        /// </summary>
        List<VideoFormat> ReceiveFormats { get; }

        void OnDataReceived(object sender, VideoData data);
    }
}
