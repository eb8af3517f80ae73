namespace Ozeki.Media
{
    /// <summary>
    /// Base of the components that produce audio (microphone, players, tone generators, calls).
    /// </summary>
    public abstract class AudioSender : AbstractMediaSender<AudioData, AudioFormat>, IAudioSender
    {
        /// <summary>
        /// The format of the audio sent; the default format unless overridden.
        /// </summary>
        public virtual AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }

        public bool ConnectReceiver(IAudioReceiver receiver)
        {
            return AddReceiver(receiver);
        }

        public bool DisconnectReceiver(IAudioReceiver receiver)
        {
            return RemoveReceiver(receiver);
        }

        public bool IsReceiverConnected(IAudioReceiver receiver)
        {
            return HasReceiver(receiver);
        }

        protected override void Deliver(object receiver, AudioData data)
        {
            ((IAudioReceiver)receiver).OnDataReceived(this, data);
        }
    }
}
