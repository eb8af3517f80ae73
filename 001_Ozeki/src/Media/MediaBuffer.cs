using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Byte buffer that gives out frames of a fixed size. BytePool keeps everything put in;
    /// Circular keeps at most MaxFrames frames and drops the oldest bytes; Jitter is Circular that
    /// starts giving frames only when PrebufferFrames frames are waiting, and waits again after
    /// running empty, so uneven arrival is smoothed out.
    /// </summary>
    public class MediaBuffer : IMediaBuffer
    {
        private const int MaxFrames = 50;
        private const int PrebufferFrames = 3;

        private readonly object _sync = new object();
        private readonly Queue<byte> _bytes = new Queue<byte>();
        private readonly MediaBufferType _type;
        private readonly int _frameSize;
        private bool _prebuffering = true;
        private bool _disposed;

        private MediaBuffer(MediaBufferType type, int frameSize)
        {
            _type = type;
            _frameSize = frameSize;
        }

        /// <summary>
        /// A buffer of the given kind giving frames of frameSize bytes.
        /// </summary>
        public static IMediaBuffer Create(MediaBufferType type, int frameSize)
        {
            return new MediaBuffer(type, frameSize);
        }

        public void Put(byte[] data)
        {
            if (data == null)
                return;
            lock (_sync)
            {
                if (_disposed)
                    return;
                foreach (var b in data)
                    _bytes.Enqueue(b);
                if (_type != MediaBufferType.BytePool)
                {
                    while (_bytes.Count > MaxFrames * _frameSize)
                        _bytes.Dequeue();
                }
            }
        }

        public byte[] Get()
        {
            lock (_sync)
            {
                if (_disposed || _frameSize <= 0)
                    return null;
                if (_type == MediaBufferType.Jitter)
                {
                    if (_prebuffering && _bytes.Count < PrebufferFrames * _frameSize)
                        return null;
                    _prebuffering = false;
                }
                if (_bytes.Count < _frameSize)
                {
                    _prebuffering = true;
                    return null;
                }
                var frame = new byte[_frameSize];
                for (int i = 0; i < frame.Length; i++)
                    frame[i] = _bytes.Dequeue();
                return frame;
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _bytes.Clear();
            }
        }
    }
}
