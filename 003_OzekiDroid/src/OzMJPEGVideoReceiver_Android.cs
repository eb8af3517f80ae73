/*
 * Android MJPEG receiver that keeps the latest frame bytes in _lastValidData and, for each image
 * sent out, writes a copy of them after an HTTP header. Until a frame arrives, the default image
 * is the embedded background resource encoded as PNG. If that resource is missing or cannot be
 * converted, a blank 640x480 image is used instead.
 */
using System.Text;

namespace Ozeki.Droid
{
    public class OzMJPEGVideoReceiver_Android : Ozeki.OzMJPEGVideoReceiver_ForwardToWebpage
    {
        protected override void CreateDefaultImage()
        {
            OzEmbeddedResource image;
            if (OzEmbeddedResourceManager.Instance.TryGetResource("streamer_background.png", out image))
            {
                try
                {
                    // Any exception while decoding or encoding falls back to the blank image.
                    Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeStream(image.GetStream());
                    _lastValidData = OzAndroidBitmapConverter.GetBytes(bitmap);
                    bitmap.Recycle();
                    bitmap = null;
                }
                catch { CreateBlankImage(); }
            }
            else
            {
                CreateBlankImage();
            }
            
        }

        private void CreateBlankImage()
        {
            // A newly created ARGB bitmap is zero-filled, so the blank image is fully transparent.
            Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(640, 480, Android.Graphics.Bitmap.Config.Argb8888);
            _lastValidData = OzAndroidBitmapConverter.GetBytes(bitmap);
            bitmap.Recycle();
            bitmap = null;
        }

        protected override void OnDataReceived(object sender, Ozeki.Media.VideoData data)
        {
            // A copy is stored so that later changes to the incoming buffer do not alter the kept
            // frame.
            _lastValidData = GetArrayCopy(data.Data);
        }

        private Android.Graphics.Bitmap ToImage(byte[] data)
        {
            return OzAndroidBitmapConverter.ByteArrayToObject(data);
        }

        protected override void WriteImageToOutputStream(System.IO.MemoryStream stream, System.IO.Stream outputStream)
        {
            // A copy is written so that a frame arriving meanwhile cannot change the bytes being
            // sent. The header needs the frame length, so the frame goes into the memory stream
            // first, and the header goes out before it.
            var properArray = GetArrayCopy(_lastValidData);
            stream.Write(properArray, 0, properArray.Length);
            stream.Position = 0;
            // Write HTTP Header
            using (var header = new System.IO.MemoryStream(GetHeader(stream.Length)))
            {
                header.WriteTo(outputStream);
            }

            // Copy the memory stream to the output stream
            stream.WriteTo(outputStream);
        }
    }
}
