using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is responsible to store audio data as RAW audio syntax to a specified File or MemoryStream
    /// </summary>
    public class RawRecorder : MediaStreamReceiver
    {
        /// <summary>
        /// An existing file at the path is truncated, so none of its old bytes remain after
        /// the recorded data.
        /// </summary>
        public RawRecorder(string path) : this(new FileStream(path, FileMode.Create, FileAccess.Write))
        {
        }
 
        public RawRecorder(Stream stream) : this(stream, new WaveFormat())
        {
        }

        /// <summary>
        /// Only frames in this format, with 20 ms packets, are accepted. The stream is not rewound
        /// here.
        /// </summary>
        public RawRecorder(Stream stream, WaveFormat format)
        {
            Stream = stream;
            MediaFormat = format.AsVoIPMediaFormat(20);
            SetReceiveFormats(new[] { MediaFormat });
        }

        public AudioFormat MediaFormat { get; private set; }

        /// <summary>
        /// Data is written only between Start and Stop or Pause. Flushing each frame keeps the file
        /// current, at the cost of extra writes.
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
