/*
 * Snapshot that decodes its frame bytes into a bitmap on the first ToImage call and caches it;
 * later calls return the cached bitmap under the shared lock, and a cached non-bitmap object is
 * replaced.
 */
using Android.Graphics;

namespace Ozeki.Droid
{
    public class OzSnapshotAndroid : Media.SnapshotBase
    {
        public OzSnapshotAndroid(Media.VideoData data) : base(data)
        {
        }

        public override object ToImage()
        {
            lock (_sync)
            {
                if (cachedImage != null)
                {
                    if (cachedImage is Bitmap)
                    {
                        return (Bitmap)cachedImage;
                    }
                }
                
                Bitmap bitmap;
                bitmap = OzAndroidBitmapConverter.ByteArrayToObject(VideoData.Data);
                
                cachedImage = bitmap;
                return bitmap;
            }
        }
    }
}
