/*
 * Runs a frame through the registered image processors. The bytes are decoded into a bitmap, each
 * processor that implements the Android interface transforms it in list order under the shared
 * lock, and the result is encoded as PNG with the original format and timestamp.
 */
using Android.Graphics;
using Ozeki.Media;
using Ozeki.Vision;
using System.Text;

namespace Ozeki.Droid
{
    public class OzAndroidImageProcesserHandler : Ozeki.Vision.ImageProcesserHandlerBase
    {
        public override VideoData ProcessImage(VideoData data)
        {
            Bitmap output = OzAndroidBitmapConverter.ByteArrayToObject(data.Data);
            lock (_sync)
            {
                foreach (object processer in this._imageProcessers)
                {
                    // Entries that do not implement the Android interface are skipped without
                    // error.
                    IOzAndroidImageProcesser androidProcesser = processer as IOzAndroidImageProcesser;
                    if (androidProcesser != null)
                    {
                        output = androidProcesser.Process(output);
                    }
                }
            }
            byte[] outputData = OzAndroidBitmapConverter.GetBytes(output);
            return new VideoData(data.Format, outputData, data.Timestamp);
        }
    }
}
