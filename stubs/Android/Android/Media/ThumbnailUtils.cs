// Stand-in for the Android API: Android.Media.ThumbnailUtils.
using Android.Graphics;

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        /// <summary>
        /// Scales the source to cover width x height and crops the middle.
        /// </summary>
        public static Bitmap ExtractThumbnail(Bitmap source, int width, int height)
        {
            float scale = System.Math.Max((float)width / source.Width, (float)height / source.Height);
            int srcWidth = (int)System.Math.Round(width / scale);
            int srcHeight = (int)System.Math.Round(height / scale);
            int left = (source.Width - srcWidth) / 2;
            int top = (source.Height - srcHeight) / 2;

            var thumbnail = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            new Canvas(thumbnail).DrawBitmap(source, new Rect(left, top, left + srcWidth, top + srcHeight), new Rect(0, 0, width, height), null);
            return thumbnail;
        }
    }
}
