using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a receiver to use for custom AudioData objects
    /// </summary>
    public class GenericAudioReceiver : AudioReceiver
    {
        /// <summary>
        /// Instantiates a new receiver object to use with GenericAudioSender
        /// </summary>
        /// <param name="format">The format of the expected AudioData</param>
        public GenericAudioReceiver(AudioFormat format)
        {
            // Only frames in exactly this format are accepted by this receiver.
            SetReceiveFormats(new[] { format });
        }

        /// <summary>
        /// Returns a received AudioData object.
        /// </summary>
        public event EventHandler<AudioData> DataReceived;

        protected override void OnDataReceived(object sender, AudioData data)
        {
            // The delegate is copied to a local so that an unsubscribe on another thread cannot
            // null it between the check and the call.
            EventHandler<AudioData> dataReceived = DataReceived;
            if (dataReceived != null) dataReceived(this, data);
        }
    }
}
