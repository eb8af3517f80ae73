/*
 * Passes each frame through the subclass's ProcessImage only while started and forwards the result
 * with SendData. While stopped, incoming frames are dropped, not passed on unchanged. The
 * processer list is guarded by _sync, which is protected, so subclasses can take the same lock
 * while walking _imageProcessers.
 */
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Vision
{
    /// <summary>
    /// Runs its image processers on each frame it gets while started, and sends the result on.
    /// </summary>
    public abstract class ImageProcesserHandlerBase : VideoHandler
    {
        protected readonly object _sync = new object();
        protected readonly List<IImageProcesserWrapper> _imageProcessers = new List<IImageProcesserWrapper>();
        /// <summary>
        /// Volatile, so a Start or Stop on one thread is seen by the thread delivering frames
        /// without locking.
        /// </summary>
        volatile bool _started;

        public void AddProcesser(IImageProcesserWrapper processer)
        {
            lock (_sync)
                _imageProcessers.Add(processer);
        }

        public void RemoveProcesser(IImageProcesserWrapper processer)
        {
            lock (_sync)
                _imageProcessers.Remove(processer);
        }

        public void Start()
        {
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        public abstract VideoData ProcessImage(VideoData data);

        public override void OnDataReceived(object sender, VideoData data)
        {
            if (_started)
                SendData(ProcessImage(data));
        }

        protected override void Dispose(bool disposing)
        {
            // Stopping first makes frames that arrive during disposal be dropped before the list
            // is emptied.
            Stop();
            lock (_sync)
                _imageProcessers.Clear();
            base.Dispose(disposing);
        }
    }
}
