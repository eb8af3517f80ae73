using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Takes audio from the senders connected to it.
    /// </summary>
    public interface IAudioReceiver
    {
        /// <summary>
        /// Raised when ReceiveFormats changes.
        /// </summary>
        event EventHandler ReceiveFormatsChanged;

        /// <summary>
        /// The formats the receiver accepts, the preferred first.
        /// </summary>
        List<AudioFormat> ReceiveFormats { get; }

        AudioConverterType ConverterType { get; set; }

        void OnDataReceived(object sender, AudioData data);

        void SenderConnected(IAudioSender sender);

        void SenderDisconnected(IAudioSender sender);
    }
}
