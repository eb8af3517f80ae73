using System;
using Android.Media;
using Android.OS;
using Android.Renderscripts;

namespace Ozeki.Droid
{
    /// <summary>
    /// Takes the camera's YUV_420_888 images from the image reader while started, and gives each as a
    /// PNG picture turned upright (by CameraRotation degrees) through OnImageCaptured, time stamped in
    /// milliseconds.
    /// </summary>
    internal class OzAndroidImageListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        private RenderScript _renderScript;
        private volatile bool _started;

        /// <summary>
        /// The images arrive on the handler's thread; width and height are the reader's.
        /// </summary>
        public OzAndroidImageListener(Handler handler, int width, int height)
        {
        }

        public int CameraRotation { get; set; }

        public event EventHandler<OzAndroidVideoData> OnImageCaptured;

        public void Start()
        {
            if (_renderScript == null)
                _renderScript = RenderScript.Create(OzFrameworkAndroid.AndroidExecutionContext);
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        public void OnImageAvailable(ImageReader reader)
        {
            Image image = reader.AcquireLatestImage();
            if (image == null)
                return;
            try
            {
                if (!_started)
                    return;
                var bitmap = OzAndroidImageUtil.FixBitmapRotation(OzAndroidImageUtil.YUV_420_888_toRGB(image, _renderScript), CameraRotation);
                var data = new OzAndroidVideoData(OzAndroidBitmapConverter.GetBytes(bitmap), new OzResolution(bitmap.Width, bitmap.Height), image.Timestamp / 1000000);
                bitmap.Recycle();
                OnImageCaptured.Raise(this, data);
            }
            finally
            {
                image.Close();
            }
        }

        public override void Dispose()
        {
            _started = false;
            _renderScript?.Destroy();
            _renderScript = null;
        }
    }
}
