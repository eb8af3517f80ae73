/*
 * Connects and disconnects video receivers through the base sender's receiver list. Each frame is
 * delivered by calling the receiver's OnDataReceived with this sender as the sender argument.
 */
namespace Ozeki.Media
{
    /// <summary>
    /// Base of the components that produce video (cameras, calls).
    /// </summary>
    public abstract class VideoSender : AbstractMediaSender<VideoData, VideoFormat>, IVideoSender
    {
        public bool ConnectReceiver(IVideoReceiver receiver)
        {
            return AddReceiver(receiver);
        }

        public bool DisconnectReceiver(IVideoReceiver receiver)
        {
            return RemoveReceiver(receiver);
        }

        public bool IsReceiverConnected(IVideoReceiver receiver)
        {
            return HasReceiver(receiver);
        }

        /// <summary>
        /// Receivers added through ConnectReceiver are IVideoReceiver, so the cast holds for them.
        /// </summary>
        protected override void Deliver(object receiver, VideoData data)
        {
            ((IVideoReceiver)receiver).OnDataReceived(this, data);
        }
    }
}
