namespace Ozeki.Media
{
    /// <summary>
    /// Sends audio to the receivers connected to it (MediaConnector connects them).
    /// </summary>
    public interface IAudioSender
    {
        AudioFormat GetAudioFormat();

        /// <summary>
        /// False if the receiver is already connected.
        /// </summary>
        bool ConnectReceiver(IAudioReceiver receiver);

        /// <summary>
        /// False if the receiver was not connected.
        /// </summary>
        bool DisconnectReceiver(IAudioReceiver receiver);

        bool IsReceiverConnected(IAudioReceiver receiver);
    }
}
