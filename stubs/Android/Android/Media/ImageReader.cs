// Stand-in for the Android API: Android.Media.ImageReader, the images a camera stream draws into its
// Surface, handed to the listener on its handler's thread.
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Media
{
    public class ImageReader : Java.Lang.Object
    {
        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader reader);
        }

        readonly object _sync = new object();
        readonly Queue<Image> _queued = new Queue<Image>();
        readonly int _maxImages;
        int _acquired;
        IOnImageAvailableListener _listener;
        Handler _handler;
        bool _closed;

        ImageReader(int width, int height, ImageFormatType format, int maxImages)
        {
            Width = width;
            Height = height;
            ImageFormat = format;
            _maxImages = maxImages;
            Surface = new Surface(this);
        }

        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages)
        {
            return new ImageReader(width, height, format, maxImages);
        }

        public int Width { get; }

        public int Height { get; }

        public ImageFormatType ImageFormat { get; }

        public Surface Surface { get; }

        /// <summary>
        /// The listener is called on the handler's looper (the current thread's when null).
        /// </summary>
        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            lock (_sync)
            {
                _listener = listener;
                _handler = handler ?? new Handler((System.Action<Message>)null);
            }
        }

        /// <summary>
        /// The newest image waiting, the older ones closed; null when none waits.
        /// </summary>
        public Image AcquireLatestImage()
        {
            lock (_sync)
            {
                Image latest = null;
                while (_queued.Count > 0)
                {
                    latest?.Close();
                    latest = _queued.Dequeue();
                }
                return latest;
            }
        }

        /// <summary>
        /// A frame from the camera: dropped while maxImages images are open (as a stalled stream),
        /// else queued and announced to the listener.
        /// </summary>
        internal void Deliver(byte[] nv21, long timestamp)
        {
            IOnImageAvailableListener listener;
            Handler handler;
            lock (_sync)
            {
                if (_closed || _acquired >= _maxImages)
                    return;
                _acquired++;
                _queued.Enqueue(new Image(this, Width, Height, nv21, timestamp));
                listener = _listener;
                handler = _handler;
            }
            if (listener != null)
                handler.Looper.Post(() => listener.OnImageAvailable(this));
        }

        internal void Release()
        {
            lock (_sync)
                _acquired--;
        }

        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
                _queued.Clear();
            }
        }

        public override void Dispose()
        {
            Close();
        }
    }
}
