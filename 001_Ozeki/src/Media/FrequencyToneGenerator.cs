using System.IO;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for generate frequency tone with specific frequency and duration.
    /// </summary>
    public class FrequencyToneGenerator : TimerBasedMediaHandler
    {
        private AudioFormat format;
        private FrequencyGenerator frequencyGenerator;
        private MemoryStream frequencyBuffer;

        /// <summary>
        /// Generate must be called before Start. Until then the buffer is null and the first timer
        /// tick would fail.
        /// </summary>
        public FrequencyToneGenerator()
        {
            format = new AudioFormat();
        }

        /// <summary>
        /// Method for generate frequency tone with specific frequency and duration before starting it.
        /// </summary>
        /// <param name="frequency">Tone frequency</param>
        /// <param name="duration">Tone duration</param>
        public void Generate(int frequency, int duration)
        {
            frequencyGenerator = new FrequencyGenerator(frequency);
            frequencyBuffer = GenerateFrequency(duration);
        }

        /// <summary>
        /// Method to start generating a frequency tone with a specific frequency, lasting for a duration of time.
        /// </summary>
        public void Start()
        {
            startTimer();
        }

        /// <summary>
        /// Method to stop generating frequency tone.
        /// </summary>
        public void Stop()
        {
            stopTimer();
        }

        private AudioData SendFrequency(uint timestamp)
        {
            // This is 160 samples of 16-bit audio, which is 20 ms at 8000 samples per second.
            byte[] frame = new byte[320]; //20ms for 16 bit, 8000 sample per second, PCMA, PCMU has 160 bytes

            // Once the tone is used up, silent frames keep being sent until Stop is called. A
            // partly filled final frame is zero-padded.
            if (frequencyBuffer.Read(frame, 0, frame.Length) == 0)
                return new AudioData(format, new byte[320], timestamp);

            return new AudioData(format, frame, timestamp);
        }

        private MemoryStream GenerateFrequency(int duration)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] frequency = Ozeki.Common.Converters.ToByteArray(frequencyGenerator.Generate(duration, 50));
                ms.Write(frequency, 0, frequency.Length);
                return new MemoryStream(ms.ToArray());
            }
        }

        protected override void TimerTick(uint timeStamp)
        {
            SendMediaData(SendFrequency(timeStamp));
        }

        /// <summary>
        /// Get the audio format that this class is set to.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            return format;
        }
    }
}
