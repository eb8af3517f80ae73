using Android.Graphics;

namespace Ozeki.Droid
{
    /// <summary>
    /// Brings bitmaps to one size: scaled to cover it, with what is over cropped evenly from both sides.
    /// </summary>
    public class OzAndroidBitmapCropper
    {
        private readonly int _width;
        private readonly int _height;

        public OzAndroidBitmapCropper(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// A new bitmap of the size with the middle of the image; paint (may be null) draws it.
        /// </summary>
        public Bitmap FitImage(Bitmap image, Paint paint)
        {
            float scale = System.Math.Max((float)_width / image.Width, (float)_height / image.Height);
            int srcWidth = (int)System.Math.Round(_width / scale);
            int srcHeight = (int)System.Math.Round(_height / scale);
            int left = (image.Width - srcWidth) / 2;
            int top = (image.Height - srcHeight) / 2;

            Bitmap result = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb8888);
            using (Canvas canvas = new Canvas(result))
            {
                canvas.DrawBitmap(image, new Rect(left, top, left + srcWidth, top + srcHeight), new Rect(0, 0, _width, _height), paint);
            }
            return result;
        }
    }
}
