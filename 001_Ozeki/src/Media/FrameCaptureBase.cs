using System;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// Passes on a few of the frames it gets, while started: frameCount frames every interval
    /// seconds (SetInterval), each the newest frame got since the one passed before.
    /// </summary>
    public abstract class FrameCaptureBase : VideoHandler
    {
        private readonly object _sync = new object();
        private readonly Timer _timer;
        private int _period = 1000;
        private VideoData _latest;

        protected FrameCaptureBase()
        {
            _timer = new Timer(tick);
        }

        /// <summary>
        /// Takes effect at the next Start.
        /// </summary>
        public void SetInterval(int interval, int frameCount)
        {
            _period = Math.Max(1, interval * 1000 / Math.Max(1, frameCount));
        }

        public void Start()
        {
            _timer.Change(_period, _period);
        }

        public void Stop()
        {
            Stop(false);
        }

        /// <summary>
        /// Stops passing frames on; with clearFrame the frame got last is dropped too, so a new start
        /// waits for a new frame.
        /// </summary>
        public void Stop(bool clearFrame)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            if (clearFrame)
            {
                lock (_sync)
                    _latest = null;
            }
        }

        public override void OnDataReceived(object sender, VideoData data)
        {
            lock (_sync)
                _latest = data;
        }

        /// <summary>
        /// Called with each frame passed on, before the receivers get it.
        /// </summary>
        protected virtual void CallOnFrameCaptured(VideoData data)
        {
        }

        private void tick(object state)
        {
            VideoData frame;
            lock (_sync)
            {
                frame = _latest;
                _latest = null;
            }
            if (frame == null)
                return;
            try
            {
                CallOnFrameCaptured(frame);
                SendData(frame);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "Frame capture failed");
            }
        }

        protected override void Dispose(bool disposing)
        {
            _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
