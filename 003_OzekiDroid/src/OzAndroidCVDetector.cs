using System;
using Ozeki.Vision;

namespace Ozeki.Droid
{
    /// <summary>
    /// Runs a detector (made by ConstructDetector) on the frames that its ProcesserHandler gets, and
    /// raises OnDetectionOccured for the detections it lets through: a detection equal to the last one
    /// raised (any face, as faces have no equality of their own) at most once per Delay seconds.
    /// </summary>
    public abstract class OzAndroidCVDetector<T> : IDisposable where T : OzAndroidCVDetectionArgs
    {
        private readonly object _sync = new object();
        private DateTime _lastRaised = DateTime.MinValue;
        private object _last;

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
        /// True (and the detection and the time are taken) when something was detected that differs
        /// from the last detection raised, or Delay seconds have passed since then.
        /// </summary>
        protected bool CanRaiseEvent(object detected)
        {
            lock (_sync)
            {
                if (detected == null || (detected.Equals(_last) || detected is OzFace_Android) && DateTime.UtcNow - _lastRaised < TimeSpan.FromSeconds(Delay))
                    return false;
                _last = detected;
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
