/*
 * Base for timed media buffers. Put fills Buffer, and each Timer tick takes one chunk under Sync,
 * stamps it with the mapper's time and raises SendIndication. Subclasses supply the chunk size,
 * the packetization time and the wrapping of raw bytes, and must call UpdateBufferDataSize once
 * the size is known. Close stops the timer and disposes the buffer.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Threading;

namespace Ozeki.VoIP
{
    internal abstract class VoIPMediaDataBuffer : IRTPMediaDataBuffer
    {
        private ILog _logger = null;
        /// <summary>
        /// Set to 1 by Close, and ticks check it to stop delivering.
        /// </summary>
        private int _closed = 0;

        private TimeMapper timeMapper = null;

        protected MediaTimer Timer { get; private set; }
        protected IMediaBuffer Buffer { get; set; }
        protected object Sync { get; private set; }
        protected bool UseJitterBuffer { get; set; }

        protected VoIPMediaDataBuffer()
        {
            Sync = new object();
            UseJitterBuffer = true;

            _logger = LogManager.GetLogger("RTP.MediaBuffer");

            // The timer starts before any subclass constructor body runs, so subclass overrides
            // called from a tick must cope with unset state.
            Timer = new MediaTimer(20);
            Timer.Tick += Timer_Tick;
            Timer.Start();

            timeMapper = new TimeMapper(1000, 0);
        }

        public int CurrentPayloadType { get; protected set; }

        public abstract bool Put(MediaData data);
        public abstract bool UpdateSelectedCodec(CodecDescription newSelectedCodec, ChannelMediaStrategy mediaStrategy);

        public event EventHandler<MediaDataSendIndicationEventArgs> SendIndication;

        public void Close()
        {
            // Only the first call gets past this check, and later calls return at once.
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;

            if (Timer != null)
            {
                Timer.Tick -= Timer_Tick;
                Timer.Dispose();
                Timer = null;
            }

            if (Buffer != null)
                Buffer.Dispose();
        }

        public void UpdateJitterBuffer(bool enabled)
        {
            UseJitterBuffer = enabled;
            UpdateBufferDataSize();
        }

        protected void UpdateBufferDataSize()
        {
            int bufferMaxSize = GetOutputDataSize();
            // A zero size leaves any existing buffer in place.
            if (bufferMaxSize == 0)
                return;

            // The old buffer is disposed, so any data still queued in it is dropped.
            if (Buffer != null)
                Buffer.Dispose();

            if (UseJitterBuffer)
                Buffer = MediaBuffer.Create(MediaBufferType.Jitter, bufferMaxSize);
            else
                Buffer = MediaBuffer.Create(MediaBufferType.Circular, bufferMaxSize);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_closed == 1)
                return;

            lock (Sync)
            {
                if (timeMapper == null)
                    return;

                // Time advances on every tick, even when no data is ready, so timestamps follow
                // elapsed ticks rather than sent packets.
                timeMapper.IncrementExternalTime(GetPacketizationTime());

                if (Buffer == null)
                    return;

                byte[] data = Buffer.Get();
                if (data == null)
                    return;

                MediaData mediaData = CreateVoIPMediaData(data, timeMapper.SystemTime);
                MediaDataSendIndicationEventArgs args = new MediaDataSendIndicationEventArgs { MediaData = mediaData, PayloadType = CurrentPayloadType };
                // The event is raised while Sync is held, so a codec update waits until the
                // handler returns.
                OnSendIndication(args);
            }
        }

        protected abstract int GetOutputDataSize();
        protected abstract int GetPacketizationTime();
        protected abstract MediaData CreateVoIPMediaData(byte[] data, uint systemTime);

        private void OnSendIndication(MediaDataSendIndicationEventArgs args)
        {
            // Copying to a local means an unsubscribe between the check and the call cannot lead
            // to a null call.
            EventHandler<MediaDataSendIndicationEventArgs> handler = SendIndication;
            if (handler != null)
                handler(this, args);
        }
    }
}
