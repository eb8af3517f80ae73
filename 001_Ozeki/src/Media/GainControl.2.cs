/*
 * Amplifies or attenuates 8 kHz mono 16-bit audio by a decibel setting held in a VolumeControl,
 * then forwards the result downstream.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    public class GainControl : AudioHandler
    {
        private readonly VolumeControl _control;

        public double Decibel
        {
            get { return _control.Decibel; }
            set { _control.Decibel = value; }
        }

        public GainControl()
            : base(null)
        {
            _control = new VolumeControl();
            this.ConverterType = AudioConverterType.DecibelBased;
            this.SetReceiveFormats(new AudioFormat[] { new AudioFormat(8000, 1, 16, 20) });
        }

        public override void OnDataReceived(object sender, AudioData data)
        {
            // At 0 dB the packet passes through unchanged. Otherwise the bytes become 16-bit
            // samples, are scaled, and are sent in a new packet with the original format and
            // timestamp.
            if (Decibel == 0)
            {
                SendData(data);
            }
            else
            {
                short[] amplifiedSamples = _control.ModifyDb(data.Data.ToShortArray());
                SendData(new AudioData(data.Format, amplifiedSamples.ToByteArray(), data.Timestamp));
            }
        }

        public override AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }
    }
}
