namespace Ozeki.Media
{
    /// <summary>
    /// Sends video to the receivers connected to it (MediaConnector connects them).
    /// </summary>
    public interface IVideoSender
    {
        /// <summary>
        /// False if the receiver is already connected.
        /// </summary>
        bool ConnectReceiver(IVideoReceiver receiver);

        /// <summary>
        /// False if the receiver was not connected.
        /// </summary>
        bool DisconnectReceiver(IVideoReceiver receiver);

        bool IsReceiverConnected(IVideoReceiver receiver);
    }
}
