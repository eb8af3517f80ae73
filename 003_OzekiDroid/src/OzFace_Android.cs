using Android.Graphics;

namespace Ozeki.Droid
{
    /// <summary>
    /// A face found on a frame: its top left corner and size in pixels.
    /// </summary>
    public class OzFace_Android : IOzAndroidDrawableObject
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public OzFace_Android(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Outlines the face in green (3 pixels wide) on the bitmap, which must be mutable.
        /// </summary>
        public Bitmap Draw(Bitmap bitmap)
        {
            var paint = new Paint { Color = new Color(0, 255, 0, 255) };
            using (var canvas = new Canvas(bitmap))
            {
                canvas.DrawRect(new Rect(X, Y, X + Width, Y + 3), paint);
                canvas.DrawRect(new Rect(X, Y + Height - 3, X + Width, Y + Height), paint);
                canvas.DrawRect(new Rect(X, Y, X + 3, Y + Height), paint);
                canvas.DrawRect(new Rect(X + Width - 3, Y, X + Width, Y + Height), paint);
            }
            return bitmap;
        }

        public override string ToString()
        {
            return "Position: " + X + "," + Y + ", size: " + Width + "x" + Height;
        }
    }
}
