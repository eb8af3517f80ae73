/*
 * Base for senders that play out a Stream, with an IsStreaming flag and the stream guarded by the
 * shared Sync lock. Start, Pause and Stop are virtual and only change the flag; Stop also rewinds
 * a seekable stream and raises Stopped. GetAudioFormat reports OutputFormat and fills it with a
 * default AudioFormat on first use when no derived class has set one.
 */
using System.IO;
using System;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is the base class for any media file playback 
    /// </summary>
    public class MediaStreamSender : AudioSender
    {
        /// <summary>
        /// Derived classes lock on this object so that reading from the stream cannot interleave
        /// with a rewind in Stop or with a replacement of Stream.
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

        protected MediaStreamSender()
        {
        }

        protected MediaStreamSender(string filePath)
        {
        }

        protected MediaStreamSender(Stream stream)
        {
            _stream = stream;
            // The position is reset at once, so a stream that cannot seek fails here.
            Stream.Position = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop runs first, so the stream is rewound and Stopped is raised while the stream
                // is still usable.
                Stop();
                if (_stream != null)
                {
                    _stream.Dispose();
                }
            }
        }

        public virtual void Pause()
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
            // Handlers run outside the lock. Calling Stop when not streaming returns earlier and
            // raises nothing.
            OnStopped();
        }

        private void OnStopped()
        {
            EventHandler<EventArgs> handler = Stopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public virtual AudioFormat OutputFormat { get; protected set; }

        public override AudioFormat GetAudioFormat()
        {
            if (OutputFormat == null)
                OutputFormat = new AudioFormat();

            return OutputFormat;
        } 
    }
}
