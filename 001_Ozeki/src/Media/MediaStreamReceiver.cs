using System;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides basic functionality for receiving audio stream. Don't use it directly!
    /// </summary>
    public abstract class MediaStreamReceiver : AudioReceiver
    {
        /// <summary>
        /// Written only under Sync.
        /// </summary>
        bool _isStreaming = false;
        private Stream _stream = null;

        /// <summary>
        /// Gets if the receiver is currently streaming or not. Read-Only.
        /// </summary>
        public bool IsStreaming
        {
            get { return _isStreaming; }
            private set { _isStreaming = value; }
        }

        /// <summary>
        /// Gets or sets the stream which will be used by the receiver.
        /// If it's a stream which can be seeked through, Position can be used to get or set which index
        /// the stream is at.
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
        /// Gets or sets the position of the stream.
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
        /// Occurs when the receiver is stopped.
        /// </summary>
        public event EventHandler<EventArgs> Stopped;

        void OnStopped()
        {
            var handler = Stopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
		/// <summary>
		/// Shared with derived classes so their stream access locks on the same object.
		/// </summary>
		protected readonly object Sync = new object();


        protected MediaStreamReceiver()
        {

        }
        /// <summary>
        /// Initializes a MediaStreamReceiver. The file path is not used.
        /// </summary>
        /// <param name="filePath">Path of an audio file.</param>
        protected MediaStreamReceiver(string filePath)
        {
        }
        /// <summary>
        /// The stream must be non-null and seekable, or setting Position throws.
        /// </summary>
        protected MediaStreamReceiver(Stream stream)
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
        /// Pauses the receiver in case it was streaming.
        /// </summary>
        public void Pause()
        {
            // Unlike Stop, Pause keeps the position and raises no event.
            lock (Sync)
            {
                if (!_isStreaming)
                    return;
                _isStreaming = false;
            }
        }

        /// <summary>
        /// Starts the receiver in case it's not already streaming.
        /// </summary>
        public virtual void Start()
        {
            lock (Sync)
            {
                if (_isStreaming)
                    return;
                _isStreaming = true;
            }
        }

        /// <summary>
        /// Stops the receiver and resets the position back to the beginning in case it was streaming.
        /// </summary>
        public virtual void Stop()
        {
            // Rewinds only seekable streams and only if it was streaming. Stopped is raised after
            // the lock is released.
            lock (Sync)
            {
                if (!_isStreaming)
                    return;
                _isStreaming = false;
                if (Stream != null && Stream.CanSeek)
                    Stream.Position = 0;
            }
            OnStopped();
        }
    }

}
