/*
 * Base for video consumers. Each instance gets an ID when it is built and keeps a list of the
 * formats it accepts. Frames that arrive through IVideoReceiver are passed on to the subclass's
 * OnDataReceived. Subclasses set their formats with SetReceiveFormats and free resources by
 * overriding Dispose(bool).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Base of the components that consume video.
    /// </summary>
    public abstract class VideoReceiver : IVideoReceiver, IDisposable
    {
        private List<VideoFormat> _receiveFormats = new List<VideoFormat>();

        /// <summary>
        /// Identifies the receiver in logs.
        /// </summary>
        public string ID { get; private set; }

        public List<VideoFormat> ReceiveFormats
        {
            get { return _receiveFormats; }
        }

        protected VideoReceiver()
        {
            ID = UniqueIdGenerator.GenerateId();
        }

        protected void SetReceiveFormats(params VideoFormat[] formats)
        {
            // A null array gives an empty list. The list is replaced, not changed, so a list read
            // earlier from ReceiveFormats keeps the old formats.
            _receiveFormats = formats == null ? new List<VideoFormat>() : formats.ToList();
        }

        protected abstract void OnDataReceived(object sender, VideoData data);

        /// <summary>
        /// Explicit interface method, so senders can deliver frames while the overridable handler
        /// stays protected.
        /// </summary>
        void IVideoReceiver.OnDataReceived(object sender, VideoData data)
        {
            OnDataReceived(sender, data);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops a subclass finalizer from running after Dispose has already been called.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
