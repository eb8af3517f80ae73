using Ozeki.Common;
namespace Ozeki.Media
{
    /// <summary>
    /// The GainControl task is to adjust the sound level of an AudioSender device in decibel units, granting more freedom over controlling its volume than a simple percentage value would.
    /// </summary>
    /// <example>The code below demonstrates a way to use the GainControl in decibels
    /// <code language="C#">
    /// GainControl gc = new GainControl();
    /// gc.Decibel = -30;
    /// </code>	 
    /// </example>
    public class GainControl : AudioHandler
    {
        private readonly VolumeControl _control;

        /// <summary>
        /// Gets or sets the sound level in decibel units to adjust the audio output signal to.
        /// </summary>
        public double Decibel
        {
            get
            {
                return _control.Decibel;

            }
            set
            {
                _control.Decibel = value;
            }
        }
        
        /// <summary>
        /// Constructs an AudioSender component specialized in adjusting the audio signal in decibel.
        /// </summary>
        public GainControl()
            : base(null)
        {
            // Accepts 8000 Hz, mono, 16-bit audio in 20 ms packets.
            _control = new VolumeControl();
            ConverterType = AudioConverterType.PCMU;
            SetReceiveFormats(new[] { new AudioFormat(rate: 8000, channelCount: 1, bitRate: 16, packetizationTime: 20) });
        }

        /// <summary>
        /// Apply the audio volume control scheme on the incoming audio data by adjusting its decibel value.
        /// </summary>
        /// <param name="sender">The sender sending the audio data to this component.</param>
        /// <param name="data">An AudioData object containing the audio data to be processed.</param>
        public override void OnDataReceived(object sender, AudioData data)
        {
            // At 0 dB the packet passes through untouched and the sample conversion is skipped.
            if (Decibel == 0)
            {
                SendData(data);
                return;
            }
            // Data is treated as 16-bit samples. The result keeps the original format and
            // timestamp.
            var result = _control.ModifyDb(data.Data.ToShortArray());
            SendData(new AudioData(data.Format, result.ToByteArray(), data.Timestamp));
        }

        /// <summary>
        /// Reports a default AudioFormat, not the receive format set in the constructor.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }
    }
}
