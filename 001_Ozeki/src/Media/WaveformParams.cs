namespace Ozeki.Media
{
    /// <summary>
    /// Plain settings holder with no validation.
    /// </summary>
    public class WaveformParams
    {
        /// <summary>
        /// Gets or sets an amount of DirectSound buffers.
        /// </summary>
        public int BuffersNum { get; set; }

        /// <summary>
        /// Gets or sets a required delay (in milliseconds) in time between where the device writes and where it plays back.
        /// </summary>
        /// <remarks>
        /// <para/> If a device has another latency than this, the library will try to
        /// <para/> resample the other stream. Sometimes this can cause unexpected results.
        /// <para/> request latency is represented by "requestLatency" parameter in DirectSoundStream constructor.
        /// </remarks>
        public int BufferLatency { get; set; }

        /// <summary>
        /// Gets or sets the enabling value of delayed Start method of Direct Sound.
        /// </summary>
        public bool DelayedStart { get; set; }

        /// <summary>
        /// Gets or sets the value of Start Delay in milliseconds.
        /// </summary>
        public int StartDelay { get; set; }

        /// <summary>
        /// Gets or sets a multiplier to define how many timers wait for stream to catch with Dispatcher timers.
        /// </summary>
        public int StreamLengthMultiplier { get; set; }

        /// <summary>
        /// Initiates Default constructor with Buffers number and Buffer latency
        /// </summary>
        public WaveformParams()
        {
            // Defaults are 50 buffers, 20 ms latency, no delayed start, a 2000 ms start delay and
            // a multiplier of 4.
            BuffersNum = 50;
            BufferLatency = 20;
            DelayedStart = false;
            StartDelay = 2000;
            StreamLengthMultiplier = 4;
        }
    }

    /// <summary>
    /// Carries a recorded buffer together with a separate byte count.
    /// </summary>
    public class WaveInDataEventArgs : System.EventArgs
    {
        private readonly byte[] _buffer;
        private readonly int _bytes;

        public byte[] Buffer
        {
            get { return _buffer; }
        }

        public int BytesRecorded
        {
            get { return _bytes; }
        }

        public WaveInDataEventArgs(byte[] buffer, int bytes)
        {
            // The array is kept by reference, not copied, so handlers see the producer's own
            // buffer.
            _buffer = buffer;
            _bytes = bytes;
        }
    }
}
