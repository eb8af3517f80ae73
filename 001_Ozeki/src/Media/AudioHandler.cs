using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// A component in the middle of an audio chain: it receives audio, works on it and sends
    /// the result on with SendData.
    /// </summary>
    public abstract class AudioHandler : AudioSender, IAudioReceiver
    {
        private List<AudioFormat> _receiveFormats = new List<AudioFormat>();

        public event EventHandler ReceiveFormatsChanged;

        public List<AudioFormat> ReceiveFormats
        {
            get { return _receiveFormats; }
        }

        public AudioConverterType ConverterType { get; set; }

        /// <summary>
        /// receiveFormats are the accepted formats; null means none is set yet.
        /// </summary>
        protected AudioHandler(IEnumerable<AudioFormat> receiveFormats)
        {
            if (receiveFormats != null)
                _receiveFormats = receiveFormats.ToList();
        }

        /// <summary>
        /// Replaces the accepted formats and raises ReceiveFormatsChanged.
        /// </summary>
        protected void SetReceiveFormats(params AudioFormat[] formats)
        {
            _receiveFormats = formats == null ? new List<AudioFormat>() : formats.ToList();
            var handler = ReceiveFormatsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public abstract void OnDataReceived(object sender, AudioData data);

        /// <summary>
        /// Sends audio on to the connected receivers.
        /// </summary>
        protected void SendData(AudioData data)
        {
            SendMediaData(data);
        }

        public virtual void SenderConnected(IAudioSender sender)
        {
        }

        public virtual void SenderDisconnected(IAudioSender sender)
        {
        }
    }
}
