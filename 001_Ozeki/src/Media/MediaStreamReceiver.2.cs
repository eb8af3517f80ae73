/*
 * Base for receivers that work on a Stream, holding the streaming flag and the stream behind the
 * shared Sync lock. Start, Pause and Stop only flip IsStreaming, and subclasses such as
 * RawRecorder check that flag under the same lock before touching the stream. Stop also rewinds a
 * seekable stream and raises Stopped, and Dispose stops before disposing the stream.
 */
using System;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is the base class for any media file playback 
    /// </summary>
    public abstract class MediaStreamReceiver : AudioReceiver
    {
        /// <summary>
        /// Protected so that derived classes can lock on it around stream access, which keeps their
        /// writes consistent with Start, Stop and replacement of Stream.
        /// </summary>
        protected readonly object Sync = new object();

        private bool _isStreaming;
        private Stream _stream;

        public bool IsStreaming
        {
            get { return _isStreaming; }
            private set { _isStreaming = value; }
        }

        public Stream Stream
        {
            get { return _stream; }
            protected set
            {
                lock (Sync)
                {
                    _stream = value;
                }
            }
        }

        protected int Position
        {
            get { return (int)_stream.Position; }
            set
            {
                lock (Sync)
                {
                    _stream.Position = value;
                }
            }
        }

        public event EventHandler<EventArgs> Stopped;

        protected MediaStreamReceiver()
        {
        }

        protected MediaStreamReceiver(string filePath)
        {
        }

        protected MediaStreamReceiver(Stream stream)
        {
            _stream = stream;
            // Rewinds the supplied stream right away, so the stream must be seekable.
            Stream.Position = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                if (_stream != null)
                {
                    _stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike Stop, Pause keeps the stream position and raises no event, so a later Start
        /// resumes where it left off.
        /// </summary>
        public void Pause()
        {
            lock (Sync)
            {
                if (!_isStreaming)
                    return;

                _isStreaming = false;
            }
        }

        public virtual void Start()
        {
            lock (Sync)
            {
                if (_isStreaming)
                    return;

                _isStreaming = true;
            }
        }

        public virtual void Stop()
        {
            lock (Sync)
            {
                if (!_isStreaming)
                    return;

                _isStreaming = false;

                if (Stream != null && Stream.CanSeek)
                {
                    Stream.Position = 0;
                }
            }
            // Raised after the lock is released, and only when the state actually changed from
            // streaming.
            OnStopped();
        }

        private void OnStopped()
        {
            EventHandler<EventArgs> handler = Stopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
