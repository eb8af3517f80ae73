using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Base of the components that consume audio (speaker, recorders, detectors, calls).
    /// </summary>
    public abstract class AudioReceiver : IAudioReceiver, IDisposable
    {
        private List<AudioFormat> _receiveFormats = new List<AudioFormat>();

        /// <summary>
        /// Identifies the receiver in logs.
        /// </summary>
        public string ID { get; private set; }

        public event EventHandler ReceiveFormatsChanged;

        public List<AudioFormat> ReceiveFormats
        {
            get { return _receiveFormats; }
        }

        public AudioConverterType ConverterType { get; set; }

        protected AudioReceiver()
        {
            ID = UniqueIdGenerator.GenerateId();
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

        protected abstract void OnDataReceived(object sender, AudioData data);

        void IAudioReceiver.OnDataReceived(object sender, AudioData data)
        {
            OnDataReceived(sender, data);
        }

        public virtual void SenderConnected(IAudioSender sender)
        {
        }

        public virtual void SenderDisconnected(IAudioSender sender)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
