using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Simple audio stream recorder.
    /// </summary>
    public class RawRecorder : MediaStreamReceiver
    {
        /// <summary>
        /// Initializes a RawRecorder which writes output to the specified file.
        /// </summary>
        /// <param name="path">Path of the file the output is written to.</param>
        public RawRecorder(string path) : this(File.Create(path))
        {
        }

        /// <summary>
        /// Records in a default WaveFormat.
        /// </summary>
        public RawRecorder(Stream stream) : this(stream, new WaveFormat())
        {

        }

        /// <summary>
        /// Initializes a RawRecorder with the specified output stream and format.
        /// </summary>
        /// <param name="stream">The stream the output is written to.</param>
        /// <param name="format">The expected format of the incoming audio.</param>
        public RawRecorder(Stream stream, WaveFormat format)
        {
            Stream = stream;
            // Incoming packets are expected in 20 ms units of this format.
            MediaFormat = WaveFormatEx.AsVoIPMediaFormat(format, 20);
            SetReceiveFormats(new AudioFormat[] {MediaFormat});
        }

        /// <summary>
        /// The expected format of the incoming audio data.
        /// </summary>
        public AudioFormat MediaFormat { get; private set; }

        /// <summary>
        /// Nothing is written until Start. Each packet is flushed at once, so the output holds
        /// everything received so far.
        /// </summary>
        protected override void OnDataReceived(object sender, AudioData audioData)
        {
            lock (Sync)
            {
                if (!IsStreaming || Stream == null)
                    return;
                Stream.Write(audioData.Data, 0, audioData.Data.Length);
                Stream.Flush();
            }
        }
    }
}
