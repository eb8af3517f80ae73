using System;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides basic functionality for sending audio stream. Don't use it directly!
    /// </summary>
    public class MediaStreamSender : AudioSender
    {
        /// <summary>
        /// Written only under Sync.
        /// </summary>
        bool _isStreaming = false;
        private Stream _stream = null;

        /// <summary>
        /// Gets if the sender is currently streaming or not. Read-Only.
        /// </summary>
        public bool IsStreaming
        {
            get { return _isStreaming; }
            private set { _isStreaming = value; }
        }

        /// <summary>
        /// Gets or sets the stream which will be used to read the data from in the transform method.
        /// If it's a stream which can be seeked through, Position can be used to get or set which index
        /// the playback is at.
        /// </summary>
        public Stream Stream
        {
            get { return _stream; }
            protected set
            {
                // Replacing the stream waits for any locked read or write on the current stream.
                lock (Sync)
                {
                    _stream = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the index at which the data will be read.
        /// </summary>
        protected int Position
        {
            // Cast to int, so only positions up to int.MaxValue are represented.
            get
            {
                return (int)_stream.Position;
            }
            set
            {
                lock (Sync)
                {
                    _stream.Position = (long)value;
                }
            }
        }

        /// <summary>
        /// Occurs when the sender is stopped manually or when the playback ends.
        /// Due to not being able to determine when the stream ends or when to repeat it when
        /// it has been in the process of streaming, the MediaStreamSender is not responsible
        /// for telling when to repeat the stream, this has to be done by a class that 
        /// inherits from it.
        /// </summary>
        public event EventHandler<EventArgs> Stopped;

        void OnStopped()
        {
            var handler = Stopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
		/// <summary>
		/// Shared with derived classes such as AudioStreamPlayback, whose TimerTick locks on it.
		/// </summary>
		protected readonly object Sync = new object();
        

        protected MediaStreamSender()
        {
            
        }
        /// <summary>
        /// Initializes a MediaStreamSender. The file path is not used.
        /// </summary>
        /// <param name="filePath">Path of an audio file.</param>
        protected MediaStreamSender(string filePath)
        {
        }
        /// <summary>
        /// The stream must be non-null and seekable, or setting Position throws.
        /// </summary>
        protected MediaStreamSender(Stream stream)
        {
            _stream = stream;
            _stream.Position = 0;
        }

        /// <summary>
        /// Stops first, so the rewind in Stop happens while the stream is still open.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();

                if (_stream != null)
                    (_stream as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Pauses the sender in case it was streaming.
        /// </summary>
        public virtual void Pause()
        {
            // Unlike Stop, Pause keeps the position and raises no event, so Start resumes where it
            // left off.
            lock (Sync)
            {
                if (!_isStreaming)
                    return;
                _isStreaming = false;
            }
        }

        /// <summary>
        /// Starts the sender in case it's not already streaming.
        /// </summary>
        public virtual void Start()
        {
            // Calling Start again while streaming does nothing.
            lock (Sync)
            {
                if (_isStreaming)
                    return;
                _isStreaming = true;
            }
        }

        /// <summary>
        /// Stops the playback and resets the position back to the beginning in case it was streaming.
        /// </summary>
        public virtual void Stop()
        {
            // Stopped fires only if the sender was streaming, and outside the lock, so handlers do
            // not run while other threads wait on Sync.
            lock (Sync)
            {
                if (!_isStreaming)
                    return;
                _isStreaming = false;
                // Only modify position back to 0 if the Stream gets streamed from the file.
                if (Stream != null && Stream.CanSeek)
                    Stream.Position = 0;
            }
            OnStopped();
        }

        /// <summary>
        /// The eventual format of the output audio after receiving and transforming.
        /// </summary>
        public virtual AudioFormat OutputFormat { get; protected set; }

        /// <summary>
        /// A default format is created on first use and kept, so later calls return the same
        /// instance until OutputFormat is set.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            if (OutputFormat == null)
                OutputFormat = new AudioFormat();
            return OutputFormat;
        }
    }
}
