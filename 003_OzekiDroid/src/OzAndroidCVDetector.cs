using System;
using Ozeki.Vision;

namespace Ozeki.Droid
{
    /// <summary>
    /// Runs a detector (made by ConstructDetector) on the frames that its ProcesserHandler gets, and
    /// raises OnDetectionOccured for the detections it lets through: at most one per Delay seconds.
    /// </summary>
    public abstract class OzAndroidCVDetector<T> : IDisposable where T : OzAndroidCVDetectionArgs
    {
        private readonly object _sync = new object();
        private DateTime _lastRaised = DateTime.MinValue;

        protected OzAndroidCVDetector(int delay)
        {
            Delay = delay;
            Detector = ConstructDetector();
            ProcesserHandler = new OzAndroidImageProcesserHandler();
            ProcesserHandler.AddProcesser(Detector);
        }

        /// <summary>
        /// Seconds between two detections raised.
        /// </summary>
        public int Delay { get; set; }

        public IImageProcesserWrapper Detector { get; private set; }

        public OzAndroidImageProcesserHandler ProcesserHandler { get; protected set; }

        public event EventHandler<T> OnDetectionOccured;

        protected abstract IImageProcesserWrapper ConstructDetector();

        /// <summary>
        /// True (and the time is taken) when something was detected and Delay seconds have passed since
        /// the last detection raised.
        /// </summary>
        protected bool CanRaiseEvent(object detected)
        {
            lock (_sync)
            {
                if (detected == null || DateTime.UtcNow - _lastRaised < TimeSpan.FromSeconds(Delay))
                    return false;
                _lastRaised = DateTime.UtcNow;
                return true;
            }
        }

        protected void CallOnDetectionOccured(T args)
        {
            OnDetectionOccured.Raise(this, args);
        }

        protected virtual void SafeDispose()
        {
        }

        public void Dispose()
        {
            SafeDispose();
        }
    }
}
