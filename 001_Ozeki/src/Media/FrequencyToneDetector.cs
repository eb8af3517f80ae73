using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for detecting frequency tone on audio stream.
    /// </summary>
    public class FrequencyToneDetector : AudioReceiver
    {
        private FrequencyReceiver freqDetector;

        /// <summary>
        /// Event is raised on frequency detection if Detect function is called.
        /// </summary>
        public event EventHandler<EventArgs> FrequencyDetected;

        /// <summary>
        /// Event is raised when Detector function is called with timeout, and not detected correspond frequency tone.
        /// </summary>
        public event EventHandler<EventArgs> FrequencyNotFound;

        /// <summary>
        /// Only 8 kHz mono 16-bit audio is accepted, which matches the fixed rate used by the
        /// frequency analysis.
        /// </summary>
        public FrequencyToneDetector()
        {
            this.SetReceiveFormats(new AudioFormat[] { new AudioFormat(8000, 1, 16)});
            freqDetector = new FrequencyReceiver();
            freqDetector.FrequencyFound += freqDetector_FrequencyFound;
            freqDetector.FrequencyTimeOut += freqDetector_FrequencyTimeOut;
            
        }

        /// <summary>
        /// If function Detector is called then FrequencyReceiver start listening to correspond frequency tone.
        /// </summary>
        /// <param name="frequency">Frequency of the tone to listen for.</param>
        /// <param name="timeout">Listening timeout. If 0 then frequency receiver listen without any timer.</param>
        public void Detect(int frequency, int timeout)
        {
            freqDetector.Start(frequency, timeout);
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            freqDetector.ReceiveData(data.Data);
        }

        /// <summary>
        /// The events are re-raised with this detector as the sender, so subscribers never see the
        /// inner receiver.
        /// </summary>
        private void freqDetector_FrequencyTimeOut(object sender, EventArgs e)
        {
            if (FrequencyNotFound != null)
                FrequencyNotFound(this, EventArgs.Empty);
        }

        private void freqDetector_FrequencyFound(object sender, EventArgs e)
        {
            if (FrequencyDetected != null)
                FrequencyDetected(this, EventArgs.Empty);
        }
    }
}
